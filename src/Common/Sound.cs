using System.IO;
using System.Media;

namespace Common
{
    /// <summary>
    /// Звуковой сигнал из wav-файла. The path may come in the device's form, with a "file:"
    /// prefix and backslashes; a missing file plays nothing.
    /// </summary>
    public class Sound
    {
        private string path;

        public Sound(string path)
        {
            path = path.Replace('\\', '/');
            this.path = path.StartsWith("file:") ? path.Substring("file:".Length) : path;
        }

        public void Play()
        {
            // SoundPlayer reads the file on a pool thread, where a missing file ends the process.
            if (File.Exists(path))
            {
                new SoundPlayer(path).Play();
            }
        }
    }
}
