/*
 * Persists GameData to a single file under Application.persistentDataPath and caches the auth
 * token in a static field. Save turns the data into JSON, appends an end marker, encrypts the text
 * with Crypto and writes it as one length-prefixed string. Load reads that string back, decrypts
 * it, strips the marker and deserializes it. GetToken checks the cache first, then the file, and
 * fills the cache as it goes. Delete clears both the cache and the file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class GameDataManager
{
    private static string fileName = "GameData";
    private static string token = null; // トークン文字列

    /// <summary>
    /// ゲームデータをファイルに保存する
    /// </summary>
    /// <param name="gameData">ゲームデータ</param>
    public static void Save(GameData gameData) {
        // Saving a GameData without a token leaves any token cached earlier in place.
        if (gameData.token != null) {
            // 認証トークンをキャッシュ
            token = gameData.token;
        }
        // ゲームデータ(JSON文字列)
        // JSONとして保存すると中身がバレるため暗号化するようにする
        string gameDataJson = JsonMapper.ToJson(gameData);
        // 書き込みエンドマークを付加
        // 文字列の暗号化・復号で事故らないように
        // 復号成功かどうかで一応有効なファイルかを判定
        gameDataJson += "[END]";

        // 暗号文
        string encryptedData = Crypto.Encrypt(gameDataJson);

        string filePath = GetFilePath();
        // FileMode.Create truncates an existing file, so each save fully replaces the previous
        // contents.
        FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        var writer = new BinaryWriter(fileStream);
        // BinaryWriter.Write(string) writes a length prefix before the text, which is the format
        // BinaryReader.ReadString expects in Load.
        writer.Write(encryptedData);
        writer.Close();
    }

    /// <summary>
    /// ゲーム情報（トークン）の削除
    /// </summary>
    public static void Delete()
    {
        // The cached token is cleared here as well, so GetToken no longer returns it.
        token = null;
        // File.Delete does not throw when the file is already absent.
        File.Delete(GetFilePath());
    }

    /// <summary>
    /// ゲームデータをファイルから読み込む
    /// </summary>
    /// <returns>ゲームデータ</returns>
    public static GameData Load() {
        string filePath = GetFilePath();

        // FileMode.Open throws FileNotFoundException when no file exists, which is why GetToken
        // checks File.Exists before calling Load.
        FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        var reader = new BinaryReader(fileStream);
        var gameData = new GameData();
        if (reader != null) {
            string data = reader.ReadString();
            // 復号 テンプレートで指定した型にデシリアライズ
            string decryptedData = Crypto.Decrypt(data);
            // 復号できた文字列の末尾に書き込みエンドマークがあるかで復号できた判定をする
            decryptedData = Regex.Replace(decryptedData, @"\[END\].*$", string.Empty);
            gameData = JsonMapper.ToObject<GameData>(decryptedData);

            reader.Close();
        }
        return gameData;
    }

    /// <summary>
    /// 認証トークンの取得
    /// </summary>
    /// <returns></returns>
    public static string GetToken() {
        // 認証トークンのキャッシュがある場合はキャッシュを返す
        if (token != null) {
            return token;
        }
        // ローカルファイルが存在して、
        // 認証トークンが格納されている場合はローカルファイルから返す
        if (File.Exists(GetFilePath())) {
            GameData gameData = Load();
            // Caches the loaded value so later calls skip the file. A null token in the file is
            // cached as null, so the next call reads the file again.
            token = gameData.token;
            return gameData.token;
        }
        // 認証トークンが存在しない場合
        return null;
    }

    /// <summary>
    /// ゲームデータファイルの場所
    /// </summary>
    /// <returns>ファイルパス</returns>
    public static string GetFilePath(){
        // Uses the fixed name "GameData" under the persistent data folder, so Save, Load, Delete
        // and GetToken all touch the same file.
        return Application.persistentDataPath + "/" + fileName;
    }
}
