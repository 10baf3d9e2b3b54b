// Stands in for the fax server's COM API (RFCOMAPILib), which cannot run here (no COM, no fax server).
// It has only the members ImgRender calls, and serves faxes from a folder on this machine, named by
// the environment variable RFCOMAPI_FAXDIR: the fax with handle H is the folder <dir>/H, and its
// attachments are the files in that folder in name order. A handle with no folder makes get_Fax throw,
// as a failed lookup on the real server would.
using System;
using System.IO;

namespace RFCOMAPILib
{
    public enum CommunicationProtocolType { cpTCPIP }

    public enum BoolType { False, True }

    public enum CreateObjectType { coFax, coAttachment }

    public interface FaxServer
    {
        string ServerName { get; set; }
        CommunicationProtocolType Protocol { get; set; }
        BoolType UseNTAuthentication { get; set; }
        string AuthorizationUserID { get; set; }
        string AuthorizationUserPassword { get; set; }
        object get_CreateObject(CreateObjectType type);
        Fax get_Fax(object handle);
    }

    public class FaxServerClass : FaxServer
    {
        public string ServerName { get; set; }
        public CommunicationProtocolType Protocol { get; set; }
        public BoolType UseNTAuthentication { get; set; }
        public string AuthorizationUserID { get; set; }
        public string AuthorizationUserPassword { get; set; }

        public object get_CreateObject(CreateObjectType type)
        {
            if (type == CreateObjectType.coFax)
                return new Fax(new string[0]);
            return new Attachment(null);
        }

        public Fax get_Fax(object handle)
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("RFCOMAPI_FAXDIR") ?? "", Convert.ToString(handle));
            if (!Directory.Exists(dir))
                throw new ArgumentException("Fax not found: " + handle);
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            return new Fax(files);
        }
    }

    public class Fax
    {
        public Fax(string[] files) { Attachments = new Attachments(files); }

        public Attachments Attachments { get; private set; }
    }

    public class Attachments
    {
        private readonly string[] _files;

        public Attachments(string[] files) { _files = files; }

        // Indexed from 1, as the real collection is.
        public Attachment this[int index]
        {
            get
            {
                if (index < 1 || index > _files.Length)
                    throw new IndexOutOfRangeException("No attachment " + index);
                return new Attachment(_files[index - 1]);
            }
        }
    }

    public class Attachment
    {
        public Attachment(string fileName) { FileName = fileName; }

        public string FileName { get; private set; }
    }
}
