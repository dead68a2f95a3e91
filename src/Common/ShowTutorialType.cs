namespace Common.Enum
{
    /// <summary>
    /// チュートリアル表示フラグ (PlayerPrefs の SHOW_TUTORIAL_*)
    /// </summary>
    public enum ShowTutorialType
    {
        NONE = 0,
        SHOW = 1,
    }
}
