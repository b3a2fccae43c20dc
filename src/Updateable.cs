namespace Fenestro
{
    public interface Updateable
    {
        /// <summary>
        /// Renews the content of the Object (reloads from the file its reading from).
        /// </summary>
        void updateContent();

        /// <summary>
        /// Retrieves the path (filename) it is reading from.
        /// </summary>
        /// <returns>The location of the file, relative to the main program.</returns>
        string getPath();
    }
}
