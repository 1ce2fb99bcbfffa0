/*
 * Declares asynchronous file operations by path: opening a stream, deleting a file, and renaming
 * one with a string result.
 */
namespace SydeVex.Networking
{
    public interface IFileAccess {
        System.Threading.Tasks.Task<System.IO.Stream> GetFileStream(string filePath);
        System.Threading.Tasks.Task DeleteFileAtPath(string path);
        System.Threading.Tasks.Task<string> RenameFileAtPath(string path, string fileName);
    }
}
