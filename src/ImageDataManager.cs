/// <summary>
/// シーン中で共通するマスターデータのみここで管理する
/// </summary>
public class ImageDataManager : SingletonMonoBehaviourFast<ImageDataManager>
{
}
