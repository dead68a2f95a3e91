using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Xunit;

namespace Game.Tests
{
    public class GameDataManagerTests : GameTest
    {
        static void ForgetCachedToken()
        {
            typeof(GameDataManager).GetField("token", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void TokenFileIsEncryptedAndReadBackAfterRestart()
        {
            ForgetCachedToken();
            GameDataManager.Save(new GameData { token = "tok-123" });
            Assert.DoesNotContain("tok-123", File.ReadAllText(GameDataManager.GetFilePath()));
            ForgetCachedToken();
            Assert.Equal("tok-123", GameDataManager.Load().token);
            Assert.Equal("tok-123", GameDataManager.GetToken());
        }

        [Fact]
        public void NoFileMeansNoToken()
        {
            ForgetCachedToken();
            GameDataManager.Save(new GameData { token = "gone" });
            GameDataManager.Delete();
            Assert.False(File.Exists(GameDataManager.GetFilePath()));
            ForgetCachedToken();
            Assert.Null(GameDataManager.GetToken());
        }

        [Fact]
        public void FileThatDoesNotDecryptIsRefused()
        {
            ForgetCachedToken();
            using (var writer = new BinaryWriter(File.Create(GameDataManager.GetFilePath())))
                writer.Write(System.Convert.ToBase64String(new byte[32]));
            Assert.Throws<CryptographicException>(() => GameDataManager.GetToken());
        }
    }
}
