namespace PrinoVex.VHDXStorage.Core.GPT
{    
    /// <summary>
    /// Class which represents the Windows Operating System
    /// </summary>
    public sealed class WindowsOperatingSystem
    {
        #region "Constructor"
        /// <summary>
        /// Default Constructor
        /// </summary>
        public WindowsOperatingSystem()
        {
        }
        #endregion
    }
}
