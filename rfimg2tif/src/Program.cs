/*
 * Entry point that runs one batch of fax-to-TIFF moves.
 */
namespace rfimg2tif
{
    class Program
    {
        static void Main(string[] args)
        {
            ImgRender.Process();
        }
    }
}
