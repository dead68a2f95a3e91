/*
 * Checks the token file GameDataManager keeps in the persistent folder: Save writes the token
 * without its plain text, clearing the in-memory cache makes Load and GetToken read it back from
 * disk, Delete removes the file, and a file not written by Save makes GetToken throw.
 */
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace Game.Tests
{
    public class GameDataManagerTests : GameTest
    {
        [Fact]
        public void TokenFileIsEncryptedAndReadBackAfterRestart()
        {
            GameDataManager.Save(new GameData { token = "tok-123" });
            Assert.DoesNotContain("tok-123", File.ReadAllText(GameDataManager.GetFilePath()));
            // Without this, GetToken would answer from memory instead of the file.
            ForgetCachedToken();
            Assert.Equal("tok-123", GameDataManager.Load().token);
            Assert.Equal("tok-123", GameDataManager.GetToken());
        }

        [Fact]
        public void NoFileMeansNoToken()
        {
            GameDataManager.Save(new GameData { token = "gone" });
            GameDataManager.Delete();
            Assert.False(File.Exists(GameDataManager.GetFilePath()));
            ForgetCachedToken();
            Assert.Null(GameDataManager.GetToken());
        }

        [Fact]
        public void FileThatDoesNotDecryptIsRefused()
        {
            // A base64 string written by BinaryWriter rather than by Save.
            using (var writer = new BinaryWriter(File.Create(GameDataManager.GetFilePath())))
                writer.Write(System.Convert.ToBase64String(new byte[32]));
            Assert.Throws<CryptographicException>(() => GameDataManager.GetToken());
        }
    }
}
