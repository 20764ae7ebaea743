namespace CarScannerXamarinForms.Common
{
    public enum FileSystemElementType
    {
        Folder,
        File
    }

    /// <summary>
    /// One row of a file list: a folder, a file, or the ".." entry that leads to the parent folder.
    /// </summary>
    public class FileSystemElement
    {
        public FileSystemElement(string path, FileSystemElementType elementType, bool isParent = false)
        {
            Path = path;
            ElementType = elementType;
            Name = isParent ? ".." : System.IO.Path.GetFileName(path);
        }

        public string Path { get; }

        public string Name { get; }

        public FileSystemElementType ElementType { get; }
    }
}
