// Compile-only stand-in for the Windows Script Host Object Model (COM library wshom.ocx),
// used where that COM library can't be had. It makes no shortcut.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }
}
