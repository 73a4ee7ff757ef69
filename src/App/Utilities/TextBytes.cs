namespace App.Utilities
{
    #region Imports

    using System.Text;
    #endregion

    static     class     TextBytes
    {
        /// <summary>
        /// Uses the machine's ANSI code page, so bytes vary by locale.
        /// </summary>
        internal static byte[] ToBytes(string text) => Encoding.Default.GetBytes(text);
    };
}
