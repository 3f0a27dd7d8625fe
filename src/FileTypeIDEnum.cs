/*
 * Numbers the file types that the signature checks report; None is 3 and ZIP is 4, so each later
 * member counts up by one, ending with MP4 at 22.
 */
namespace PrinoVex.VHDXStorage
{
    class FileTypeIDEnum
    {
        public enum FileType
        {
            None = 3,
            ZIP=4,
            JPEG,  //5
            GIF, //6
            OFFICE972003,
            DOC,
            PPT,
            XLS, //10
            PDF,
            MP3,
            PNG,
            OFFICE2007_15,//14
            DOCX,
            PPTX,
            XLSX,
            WAV,//18
            AVI,
            MPG,
            BMP,
            MP4
            
       }            
    }
}
