using System.Security.Cryptography;
using SecurityDriven.Inferno.Cipher;
using ZalnoNia;
using Xunit;

namespace ZalnoNia.Tests;

public class ClientLogicTests
{
    // A masked video is AES-CTR over the whole file; the player reads it back through
    // VirtualFileStream from any offset, rebuilding the counter with EncryptUtils.Prepare.
    [Fact]
    public void MaskedFile_ReadsBackFromAnyOffset()
    {
        byte[] plain = RandomNumberGenerator.GetBytes(5000);
        byte[] iv = new byte[16];
        for (int i = 8; i < 16; i++) iv[i] = 0xFF; // the block counter carries into the upper bytes
        byte[] encrypted = new byte[plain.Length];
        using (var transform = new AesCtrCryptoTransform(EncryptUtils.sha256("secret"), new ArraySegment<byte>(iv)))
            transform.TransformBlock(plain, 0, plain.Length, encrypted, 0);
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, encrypted);
        try
        {
            var stream = new VirtualFileStream(path, iv, "secret");
            stream.Stat(out var stat, 0); // the player asks for the length first
            Assert.Equal(plain.Length, stat.cbSize);
            stream.Seek(1000, 0, IntPtr.Zero); // not on a 16-byte block boundary
            byte[] read = new byte[3000];
            stream.Read(read, read.Length, IntPtr.Zero);
            Assert.Equal(plain.AsSpan(1000, 3000).ToArray(), read);

            var wrongKey = new VirtualFileStream(path, iv, "other");
            wrongKey.Stat(out _, 0);
            wrongKey.Seek(1000, 0, IntPtr.Zero);
            wrongKey.Read(read, read.Length, IntPtr.Zero);
            Assert.NotEqual(plain.AsSpan(1000, 3000).ToArray(), read);
        }
        finally
        {
            File.Delete(path);
        }
    }

    // Custom actions: each tag the action wizard offers expands from the selection, empty when
    // nothing is selected, and an action made after the settings load never reuses a stored ID.
    [Fact]
    public void CustomActions_ExpandTheWizardsTagsAndNumberPastStoredActions()
    {
        string video = Path.Combine("videos", "Summer Trip.mp4");
        string line = "\"{video_file}\" {video_folder} {video_title} [{video_title_trimmed}] {video_link} {thumb_time} {thumb_time_seconds} {preview_image} {actor_firstname} {actor_lastname} {output_file} {pick_file}";
        Assert.Equal($"\"{video}\" videos Summer Trip 2019 HD [Summer Trip] http://v/1 01:02:05 3725.5 p.jpg Ann Lee out.txt {{pick_file}}",
            CCustomAction.ExpandTags(line, video, "Summer Trip 2019 HD", "http://v/1", 3725.5, "p.jpg", "Ann", "Lee", "out.txt"));
        Assert.Equal("[Beach Day 3] [] []", CCustomAction.ExpandTags("[{video_title_trimmed}] [{thumb_time}] [{actor_lastname}]", "", "Beach Day 3 - Cut", null, -1, null, null, null, null));

        var stored = new CCustomAction { ShortcutID = 40 }; // as the settings file reads one back
        Assert.Equal(41, new CCustomAction().ShortcutID);
    }
}
