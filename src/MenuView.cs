/*
 * Settings menu view. Awake points the tagged screen-space canvases at the main camera, adjusts
 * their scaling on screens whose aspect is near 1.333, shows the stored BGM and SE states and
 * wires every button. The sound toggles read and write the bgm_value and se_value PlayerPrefs
 * floats, where 0 means off, and push the same value into AudioManager. The other buttons either
 * switch views through ViewLoader.CleanLoad or show the user ID modal. OnOpen and OnResume resync
 * user data through Load.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuView : View {

  [SerializeField]
  private GameObject buttonReturn;

  [SerializeField]
  private GameObject buttonBGM;

  [SerializeField]
  private GameObject buttonDevice;

  [SerializeField]
  private GameObject buttonSE;

  [SerializeField]
  private GameObject buttonHelp;

  [SerializeField]
  private GameObject buttonID;

  [SerializeField]
  private GameObject buttonTips;

  [SerializeField]
  private GameObject buttonAgreement;

  [SerializeField]
  private GameObject buttonFund;

  [SerializeField]
  private GameObject buttonFund2;

  [SerializeField]
  private GameObject copyButton;

  [SerializeField]
  private Text BGMStatusText;

  [SerializeField]
  private Text SEStatusText;

  [SerializeField]
  private GameObject canvasModal;

  [SerializeField]
  private GameObject canvasClose;

  [SerializeField]
  private GameObject canvasCopyResult;

  [SerializeField]
  private GameObject canvasCopyResultClose;

  [SerializeField]
  private Text canvasTitle;

  [SerializeField]
  private Text canvasInfo;

  [SerializeField]
  private Text copyResultText;

  // Use this for initialization
  void Awake() {
    // The tag search covers the whole scene, so any active canvas with this tag, including those
    // of other loaded views, gets the main camera.
    GameObject[] cgs = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
    foreach (GameObject go in cgs) {
      go.GetComponent<Canvas>().worldCamera = Camera.main;
    }

    // Same band as the other views: 1024/768 = 1.333 is inside it, while 1920/1080 = 1.778 keeps
    // the scaler's existing reference resolution.
    float handleSize = ((float)Screen.height) / ((float)Screen.width);
    if (handleSize > 1.32f && handleSize < 1.34f) {
      foreach (GameObject go in cgs) {
        go.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852f, 1136f);
      }
    }

    //--------------------------------------------

    buttonReturn.GetComponent<Button>().onClick.AddListener(() => {

      ViewLoader.Instance.CleanLoad("HomeView");

    });

    buttonDevice.GetComponent<Button>().onClick.AddListener(() => {
      ViewLoader.Instance.CleanLoad("DeviceView");
    });

    // A missing key defaults to 1, so a fresh install shows both sounds as on. Only a stored value
    // of exactly 0 counts as off.
    bool bgmIsOff = (PlayerPrefs.GetFloat("bgm_value", 1f) == 0f);
    bool seIsOff = (PlayerPrefs.GetFloat("se_value", 1f) == 0f);
    if (bgmIsOff) {
      BGMStatusText.text = "BGM OFF";
      // The btn_d_1 sprite marks off and btn_d_3 marks on. The sprite is applied to the Button
      // found by walking up from the status text.
      GameUtils.ChangeSprite(BGMStatusText.GetComponentInParent<Button>().gameObject, "Sprites/btn_d_1", "btn_d_1");
    }
    else {
      BGMStatusText.text = "BGM ON";
      GameUtils.ChangeSprite(BGMStatusText.GetComponentInParent<Button>().gameObject, "Sprites/btn_d_3", "btn_d_3");
    }

    if (seIsOff) {
      SEStatusText.text = "SE OFF";
      GameUtils.ChangeSprite(SEStatusText.GetComponentInParent<Button>().gameObject, "Sprites/btn_d_1", "btn_d_1");
    }
    else {
      SEStatusText.text = "SE ON";
      GameUtils.ChangeSprite(SEStatusText.GetComponentInParent<Button>().gameObject, "Sprites/btn_d_3", "btn_d_3");
    }

    buttonBGM.GetComponent<Button>().onClick.AddListener(() => {

      // Input through the event system is switched off while the toggle runs and switched back on
      // at its end.
      GameUtils.SetActivationOfEventSystem(false);
      float switchingValue = 1f;
      // The state comes from PlayerPrefs, not from the label, so a stored 0 becomes 1 and any
      // nonzero value becomes 0.
      if (PlayerPrefs.GetFloat("bgm_value", 1f) == 0f) {
        SetSoundValue("bgm_value", true);
        BGMStatusText.text = "BGM ON";
        switchingValue = 1f;
        GameUtils.ChangeSprite(BGMStatusText.GetComponentInParent<Button>().gameObject, "Sprites/btn_d_3", "btn_d_3");
      }
      else {
        SetSoundValue("bgm_value", false);
        BGMStatusText.text = "BGM OFF";
        switchingValue = 0f;
        GameUtils.ChangeSprite(BGMStatusText.GetComponentInParent<Button>().gameObject, "Sprites/btn_d_1", "btn_d_1");
      }
      // Both BGM sources and the stored BGM volume receive the same 0 or 1, so the music mutes or
      // returns to full at once.
      AudioManager.Instance.BGMLoopSource.volume = switchingValue;
      AudioManager.Instance.BGMIntroSource.volume = switchingValue;
      AudioManager.Instance.VOLUME.BGM = switchingValue;
      GameUtils.SetActivationOfEventSystem(true);
    });

    buttonSE.GetComponent<Button>().onClick.AddListener(() => {

      GameUtils.SetActivationOfEventSystem(false);
      if (PlayerPrefs.GetFloat("se_value", 1f) == 0f) {
        SetSoundValue("se_value", true);
        SEStatusText.text = "SE ON";
        // Unlike the BGM toggle, only VOLUME.SE is set here; no audio source is touched.
        AudioManager.Instance.VOLUME.SE = 1f;
        GameUtils.ChangeSprite(SEStatusText.GetComponentInParent<Button>().gameObject, "Sprites/btn_d_3", "btn_d_3");
      }
      else {
        SetSoundValue("se_value", false);
        SEStatusText.text = "SE OFF";
        AudioManager.Instance.VOLUME.SE = 0f;
        GameUtils.ChangeSprite(SEStatusText.GetComponentInParent<Button>().gameObject, "Sprites/btn_d_1", "btn_d_1");
      }
      GameUtils.SetActivationOfEventSystem(true);
    });

    buttonHelp.GetComponent<Button>().onClick.AddListener(() => {

      ViewLoader.Instance.CleanLoad("HelpView");

    });
    buttonTips.GetComponent<Button>().onClick.AddListener(() => {
      ViewLoader.Instance.CleanLoad("TipsView");
    });
    buttonAgreement.GetComponent<Button>().onClick.AddListener(() => {
      // Each of the three link buttons opens HelpView with its own address as the load parameter,
      // whereas buttonHelp opens HelpView with no parameter.
      string URL = "http://terms.example/termsservice/";
      ViewLoader.Instance.CleanLoad("HelpView", URL);
    });
    buttonFund.GetComponent<Button>().onClick.AddListener(() => {
      string URL = "http://terms.example/termsservice2/";
      ViewLoader.Instance.CleanLoad("HelpView", URL);
    });
    buttonFund2.GetComponent<Button>().onClick.AddListener(() => {
      string URL = "http://terms.example/termsservice3/";
      ViewLoader.Instance.CleanLoad("HelpView", URL);
    });
    buttonID.GetComponent<Button>().onClick.AddListener(() => {
      canvasTitle.text = "ID";
      // The user is looked up on each click rather than at Awake, so the ID reflects whatever
      // UserManager holds at that moment.
      Entity.User user = UserManager.Instance.FindUser();
      canvasInfo.text = user.userId;
      canvasModal.SetActive(true);
    });

    canvasClose.GetComponent<Button>().onClick.AddListener(() => {
      canvasModal.SetActive(false);
    });
    // Copies the ID to the clipboard, then shows a second panel over the ID modal that displays
    // the copied value.
    copyButton.GetComponent<Button>().onClick.AddListener(() => {
      Entity.User user = UserManager.Instance.FindUser();
      ClipBoard.ExportString(user.userId);
      canvasCopyResult.SetActive(true);
      copyResultText.text = user.userId;
    });
    // Closing the result panel also closes the ID modal beneath it, which returns the user
    // straight to the menu.
    canvasCopyResultClose.GetComponent<Button>().onClick.AddListener(() => {
      canvasCopyResult.SetActive(false);
      canvasModal.SetActive(false);
    });
  }

  // ------------------------------------------------------------------------------
  // Protected/Private methods

  private void Load(params object[] parameters) {
    // Input is blocked around the user data sync, which runs on both open and resume.
    GameUtils.SetActivationOfEventSystem(false);
    // 自分のユーザデータを取得する
    UserManager.Instance.SyncUserAll();
    GameUtils.SetActivationOfEventSystem(true);
  }

  // Use this for initialization
  void Start() {


  }

  // ------------------------------------------------------------------------------
  // Protected/Private methods

  protected override void OnOpen(params object[] parameters) {
    // The view's full type name serves as the screen name in the analytics hit.
    GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
    Load(parameters);
  }

  protected override void OnResume(params object[] parameters) {
    Load(parameters);
  }

  private void SetSoundValue(string key, bool isOn) {
    // Only 1 or 0 is ever stored, which is what lets the == 0f checks in Awake and in the handlers
    // tell off from on.
    float value = (isOn) ? 1f : 0f;
    PlayerPrefs.SetFloat(key, value);

  }

}
