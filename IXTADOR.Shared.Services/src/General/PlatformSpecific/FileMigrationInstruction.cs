/*
 * Describes one file-system step as a source path, a destination path and the action to take
 * between them.
 */
namespace IXTADOR.Shared.Services.General.PlatformSpecific
{
    public class FileMigrationInstruction
    {
        public string SourcePath { get; set; }

        public string DestinationPath { get; set; }

        public FileActionEnum FileAction { get; set; }

        public enum FileActionEnum
        {
            Copy,
            Move,
            Delete,
            CopyMoveIndividualFilesAndFolders
        }
    }
}
