using System;
using System.IO;

/// <summary>
/// A fresh folder for the server's files and one for the user's vocal sounds, named by the
/// settings that the stand-ins read, removed again after the test.
/// </summary>
public sealed class ServerFolder : IDisposable
{
    public string Server { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    public string Vocal { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public ServerFolder()
    {
        Directory.CreateDirectory(Vocal);
        Environment.SetEnvironmentVariable("SIMULATOR_SERVER_DIR", Server);
        Environment.SetEnvironmentVariable("SIMULATOR_VOCAL_DIR", Vocal);
    }

    public string Write(string folder, string name)
    {
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, name);
        return path;
    }

    public void Dispose()
    {
        foreach (string folder in new[] { Server, Vocal })
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
    }
}
