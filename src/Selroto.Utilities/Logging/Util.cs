namespace Selroto.Utilities.Logging
{
    public class Util
    {
        /// <summary>
        /// Builds the path CommonApplicationData\Selroto\Logs; the folder is not created here.
        /// </summary>
        public static string CommonLogPath()
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Selroto"), "Logs");
        }
    }
}
