/*
 * Shows the outcome of a gacha draw and lets the player draw again. Load reads a result list, a
 * gacha type id and a resource key from the view parameters, then fills either the single-result
 * panel or a scrolling list of rows, and opens a message modal when units were awakened or
 * converted to medals. The one-more button configures a confirmation modal for the same resource,
 * whose single and multi buttons call DoGacha, which checks the balance, draws, charges and loads
 * GachaEffectView with the results, type id and key in the order Load reads its parameters.
 */
using Entity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GachaResultView : View {
  [SerializeField]
  private Text textModalTitle;
  [SerializeField]
  private Text textModalInfo;

  [SerializeField]
  private Text unitName;
  [SerializeField]
  private Text desctioption;
  [SerializeField]
  private GameObject rarityGo;
  [SerializeField]
  private GameObject unitGo;
  [SerializeField]
  private Text requiredResource;
  [SerializeField]
  private Text hasResource;
  [SerializeField]
  private Text requiredResourceNum;
  [SerializeField]
  private Text hasResourceNum;
  [SerializeField]
  private GameObject resourceImage;
  [SerializeField]
  private Button buttonModalSingle;
  [SerializeField]
  private Button buttonModalMulti;

  [SerializeField]
  private GameObject resultSingle;
  [SerializeField]
  private GameObject resultMulti;

  [SerializeField]
  private Scrollbar scrollBar;

  [SerializeField]
  private GameObject multiScrollContent;
  [SerializeField]
  private Scrollbar multiScrollBar;

  [SerializeField]
  private Button oneMoreButton;

  [SerializeField]
  private GameObject oneButtonModal;
  [SerializeField]
  private Text oneButtonInfo;
  [SerializeField]
  private Text oneButtonTitle;
  [SerializeField]
  private Button oneButtonCommit;

  /// <summary>
  /// Replaced from UserManager at the start of every Load; the modal balance texts and DoGacha's
  /// balance checks read it.
  /// </summary>
  private User user;
  private GameObject contents;
  /// <summary>
  /// Costs paired with draw counts in the one-more listener: the single cost buys 1 unit and the
  /// multi cost buys 11. For every resource the multi price is ten times the single price.
  /// </summary>
  private static readonly int SINGLE_RUBY = 500;
  private static readonly int MULTI_RUBY = 5000;

  private static readonly int SINGLE_BCOIN = 500;
  private static readonly int MULTI_BCOIN = 5000;

  private static readonly int SINGLE_SMEDAL = 1000;
  private static readonly int MULTI_SMEDAL = 10000;

  public User User
  {
    get
    {
      return user;
    }
    set
    {
      this.user = value;
    }
  }

  /// <summary>
  /// Sends a screen hit named by this class's full type name, on open only and not on resume.
  /// </summary>
  protected override void OnOpen(params object[] parameters)
  {
    GoogleAnalytics.Client.SendScreenHit(this.GetType().FullName);
    Load(parameters);
  }

  protected override void OnResume(params object[] parameters)
  {
    Load(parameters);
  }

  /// <summary>
  /// Expects parameters[0] as a List of GachaResult, parameters[1] as a boxed int gacha type id and
  /// parameters[2] as a resource key string; another type in those slots throws
  /// InvalidCastException. A list of exactly one result takes the single branch, and every other
  /// count, zero included, takes the multi branch.
  /// </summary>
  private void Load(params object[] parameters)
  {
    user = UserManager.Instance.FindUser();
    List<GachaResult> results = (List<GachaResult>)parameters[0];
    int gachaTypeId = (int)parameters[1];
    if (results.Count == 1) {

      resultSingle.SetActive(true);
      resultMulti.SetActive(false);

      // The package and bundle share one name built from a screen-width-dependent size segment and
      // the unit id, so unit 12 gives a name of the form unit_f_<size>_12.
      var assetBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + results[0].UnitId;
      var packageName = assetBundleName;

      BaseLoader.Instance.ChangeSpriteFromAssetBundle(packageName, assetBundleName, unitGo);
      Entity.Unit unitRow = UnitManager.Instance.FindUnit(results[0].UnitId);


      desctioption.text = unitRow.description;
      // unitRarityId runs 1 to 5 and is shifted to a zero-based index, so rarity 3 picks "hr" and
      // loads Sprites/Gacha/gacha_rarity_hr. An id outside 1 to 5 throws IndexOutOfRangeException.
      string rarity = "gacha_rarity_" + rarityArray[(int)unitRow.unitRarityId - 1];
      string png = "Sprites/Gacha/" + rarity;
      GameUtils.ChangeSprite(rarityGo, png, rarity);
      rarityGo.SetActive(true);
      this.unitName.text = unitRow.unitTypeName;

      // Runs on the next frame through CoroutineUtility, resetting the scroll position and hiding
      // the bar after this frame's content changes.
      CoroutineUtility.Instance.WaitOneFrame(() => {
        scrollBar.value = 1f;
        scrollBar.gameObject.SetActive(false);
      });

      // Awakening is checked before novelty, so an awakened unit never gets the medal message. A
      // new unit that is not awakened opens no modal.
      if (results[0].IsArousal) {
        oneButtonModal.SetActive(true);
        oneButtonTitle.text = "ユニット覚醒！";
        oneButtonInfo.text = "ユニット１体を\n覚醒しました";
      }else if (!results[0].IsNew) {
        oneButtonModal.SetActive(true);
        oneButtonTitle.text = "ベルセルクメダルゲット！";
        oneButtonInfo.text = "ユニット１体を\nベルセルクメダル" + GameUtils.ExchangeUnitRarityToMedal((int)unitRow.unitRarityId) + "枚\nに変換しました";
      }

    } else {

      resultSingle.SetActive(false);
      resultMulti.SetActive(true);
      // 複数ガチャ
      int medalNum = 0;
      int medalUnitNum = 0;
      int arousalUnitNum = 0;
      GameObjectUtility.DestoryChildren(multiScrollContent);
      for (int i = 0; i < results.Count; i++) {

        // One row is added per result; rows left under multiScrollContent by an earlier Load are
        // removed before this loop.
        GachaMultiItem item = multiScrollContent.AddChild("UI/GachaMultiItem", true).GetComponent<GachaMultiItem>();

        Entity.Unit unitRow = UnitManager.Instance.FindUnit(results[i].UnitId);
        
        var unitName = unitRow.unitTypeName;
        item.NameText.text = GetRarerityText((int)unitRow.unitRarityId) + unitName;
        item.NewObject.SetActive(results[i].IsNew);
        var description = unitRow.description;
        item.StoryButton.onClick.AddListener(() => {
          TipManager.Instance.CreateTip(gameObject, unitName, description);
        });
        
        // Alternates row shading: odd indexes get the lighter blue, and even indexes, the first
        // row included, get the darker one.
        if (i % 2 != 0) {
          item.BackGround.color = new Color(38f/255f, 43f/255f, 70f/255f);
        } else {
          item.BackGround.color = new Color(7f / 255f, 23f / 255f, 49f / 255f);
        }
        var assetBundleName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + results[i].UnitId;
        var packageName = assetBundleName;
        BaseLoader.Instance.ChangeSpriteFromAssetBundle(packageName, assetBundleName, item.IconUnit.gameObject);
          
        // Follows the same precedence as the single case: awakened units count only as awakened,
        // units that are not new add their rarity's medal value, and new units add nothing. With 2
        // awakened and 3 repeat units among 11 rows, arousalUnitNum is 2 and medalUnitNum is 3.
        if (results[i].IsArousal) {
          arousalUnitNum++;
        } else if (!results[i].IsNew) {
          medalUnitNum++;
          medalNum += GameUtils.ExchangeUnitRarityToMedal((int)unitRow.unitRarityId);
        }
      }

      // One modal covers both counts. Awakening takes the title, and the medal line is appended
      // only when the medal total is non-zero. With no awakenings the medal message stands alone,
      // and with neither count nothing opens.
      if(arousalUnitNum != 0) {
        oneButtonModal.SetActive(true);
        oneButtonTitle.text = "ユニット覚醒！";
        string modalInfo = "ユニット" + arousalUnitNum + "体を覚醒しました";
        if (medalNum != 0) {
          modalInfo += "\nユニット" + medalUnitNum + "体を\nベルセルクメダル" + medalNum + "枚\nに変換しました";
        }
        oneButtonInfo.text = modalInfo;
      } else if(medalNum != 0) {
        oneButtonTitle.text = "ベルセルクメダルゲット！";
        oneButtonModal.SetActive(true);
        oneButtonInfo.text = "ユニット" + medalUnitNum + "体を\nベルセルクメダル" + medalNum + "枚\nに変換しました";
      }
    }

    // Clearing first keeps repeated Load calls from stacking one-more handlers on the same button.
    oneMoreButton.onClick.RemoveAllListeners();
    // Captures parameters and gachaTypeId, so the confirmation modal offers another draw of the
    // same gacha with the same resource. Each click rebuilds the modal texts, icons and button
    // sprites for that resource. It also replaces the runtime handlers on the single and multi
    // buttons, so a click runs only the DoGacha call set here. A key other than ruby, bcoin or
    // smedal opens the modal without reconfiguring it.
    oneMoreButton.onClick.AddListener(delegate {
      
      CanvasModal.SetActive(true);
      if ((string)parameters[2] == "ruby") {
        textModalTitle.text = "ルビーガチャ";
        textModalInfo.text = "ルビーを使ってガチャを引きます。\nよろしいですか？";
        hasResource.text = "所持ルビー:";

        GameUtils.ChangeSprite(resourceIcon, "Sprites/" + spriteRubyName, spriteRubyName);
        GameUtils.ChangeSprite(resourceIconMini, "Sprites/" + spriteRubyName, spriteRubyName);

        GameUtils.ChangeSprite(buttonModalSingle.gameObject, "Sprites/Gacha/gacha_btn_ruby_1x", "gacha_btn_ruby_1x");
        GameUtils.ChangeSprite(buttonModalMulti.gameObject, "Sprites/Gacha/gacha_btn_ruby_11x", "gacha_btn_ruby_11x");


        // The balance shown comes from GetTotalRuby, the same figure DoGacha checks against.
        hasResourceNum.text = user.GetTotalRuby().ToString();
        buttonModalSingle.onClick.RemoveAllListeners();
        buttonModalSingle.onClick.AddListener(() => DoGacha(SINGLE_RUBY, gachaTypeId, 1, "ruby"));
        buttonModalMulti.onClick.RemoveAllListeners();
        buttonModalMulti.onClick.AddListener(delegate () { DoGacha(MULTI_RUBY, gachaTypeId, 11, "ruby"); });
      }
      else if ((string)parameters[2] == "bcoin") {
        textModalTitle.text = "Bコインガチャ";
        textModalInfo.text = "Bコインを使ってガチャを引きます。\nよろしいですか？";
        hasResource.text = "所持Bコイン:";

        GameUtils.ChangeSprite(resourceIcon, "Sprites/" + spriteBcoinName, spriteBcoinName);
        GameUtils.ChangeSprite(resourceIconMini, "Sprites/" + spriteBcoinName, spriteBcoinName);

        GameUtils.ChangeSprite(buttonModalSingle.gameObject, "Sprites/Gacha/gacha_btn_bercoin_1x", "gacha_btn_bercoin_1x");
        GameUtils.ChangeSprite(buttonModalMulti.gameObject, "Sprites/Gacha/gacha_btn_bercoin_11x", "gacha_btn_bercoin_11x");

        hasResourceNum.text = user.bcoin.ToString();
        buttonModalSingle.onClick.RemoveAllListeners();
        buttonModalSingle.onClick.AddListener(() => DoGacha(SINGLE_BCOIN, gachaTypeId, 1, "bcoin"));
        buttonModalMulti.onClick.RemoveAllListeners();
        buttonModalMulti.onClick.AddListener(delegate () { DoGacha(MULTI_BCOIN, gachaTypeId, 11, "bcoin"); });
      }
      else if ((string)parameters[2] == "smedal") {
        textModalTitle.text = "Sメダルガチャ";
        textModalInfo.text = "Sメダルを使ってガチャを引きます。\nよろしいですか？";
        hasResource.text = "所持Sメダル:";

        GameUtils.ChangeSprite(resourceIcon, "Sprites/" + spriteSmedalName, spriteSmedalName);
        GameUtils.ChangeSprite(resourceIconMini, "Sprites/" + spriteSmedalName, spriteSmedalName);

        GameUtils.ChangeSprite(buttonModalSingle.gameObject, "Sprites/Gacha/gacha_btn_scout_1x", "gacha_btn_scout_1x");
        GameUtils.ChangeSprite(buttonModalMulti.gameObject, "Sprites/Gacha/gacha_btn_scout_11x", "gacha_btn_scout_11x");

        hasResourceNum.text = user.smedal.ToString();
        buttonModalSingle.onClick.RemoveAllListeners();
        buttonModalSingle.onClick.AddListener(() => DoGacha(SINGLE_SMEDAL, gachaTypeId, 1, "smedal"));
        buttonModalMulti.onClick.RemoveAllListeners();
        buttonModalMulti.onClick.AddListener(delegate () { DoGacha(MULTI_SMEDAL, gachaTypeId, 11, "smedal"); });
      }
    });
    oneButtonCommit.onClick.AddListener(delegate {
      oneButtonModal.SetActive(false);
    });
  }

  /// <summary>
  /// Dispatches on the resource key, and an unknown key does nothing. When the balance is below
  /// requiredNum, ruby and bcoin load StoreView passing "GachaView", while smedal shows a message
  /// modal and stays on this view. Otherwise it draws count units, stores them, deducts
  /// requiredNum, plays the scout sound and loads GachaEffectView.
  /// </summary>
  private void DoGacha(int requiredNum, int gachaTypeId, int count, string resources) {

    if (resources.Equals("ruby")) {

      if (User.GetTotalRuby() < requiredNum) {
        ViewLoader.Instance.CleanLoad("StoreView", "GachaView");
      } else {
        var gachaResultList = UnitManager.Instance.GetCharaFromGacha(gachaTypeId, count);
        StoreManager.Instance.CreateCharaFromGacha(gachaResultList);
        StoreManager.Instance.ReduceRuby(requiredNum);
        AudioManager.Instance.PlaySE("se_btn_ruby_scout");
        ViewLoader.Instance.CleanLoad("GachaEffectView", gachaResultList, gachaTypeId, resources);
      }

    } else if (resources.Equals("smedal")) {

      if (User.smedal < requiredNum) {
        oneButtonModal.SetActive(true);
        oneButtonTitle.text = "スカウトメダルが足りません";
        oneButtonInfo.text = "バトルクリアや\n拠点のレベルアップで\nスカウトメダルを集めましょう！";
      } else {
        var gachaResultList = UnitManager.Instance.GetCharaFromGacha(gachaTypeId, count);
        StoreManager.Instance.CreateCharaFromGacha(gachaResultList);
        StoreManager.Instance.ReduceSmedal(requiredNum);
        AudioManager.Instance.PlaySE("se_btn_ruby_scout");
        ViewLoader.Instance.CleanLoad("GachaEffectView", gachaResultList, gachaTypeId, resources);
      }

    } else if (resources.Equals("bcoin")) {

      if (User.bcoin < requiredNum) {
        ViewLoader.Instance.CleanLoad("StoreView", "GachaView");
      } else {
        var gachaResultList = UnitManager.Instance.GetCharaFromGacha(gachaTypeId, count);
        StoreManager.Instance.CreateCharaFromGacha(gachaResultList);
        StoreManager.Instance.ReduceBcoin(requiredNum);
        AudioManager.Instance.PlaySE("se_btn_ruby_scout");
        ViewLoader.Instance.CleanLoad("GachaEffectView", gachaResultList, gachaTypeId, resources);
      }
    }
  }

  /// <summary>
  /// Returns a rich-text, colour-tagged rarity label for ids 1 to 5 and an empty string for any
  /// other id. Rarity 4, for example, prefixes a row name with
  /// &lt;color=#FF961A&gt;SR&lt;/color&gt;.
  /// </summary>
  private string GetRarerityText(int rarityId) {
    var rarityText = string.Empty;
    if (rarityId == 1) {
      rarityText = "<color=#F0F0F0>N</color>";
    } else if (rarityId == 2) {
      rarityText = "<color=#528BFF>R</color>";
    } else if (rarityId == 3) {
      rarityText = "<color=#A2FF00>HR</color>";
    } else if (rarityId == 4) {
      rarityText = "<color=#FF961A>SR</color>";
    } else if (rarityId == 5) {
      rarityText = "<color=#FF4242>UR</color>";
    }
    return rarityText;
  }

  /// <summary>
  /// Indexed by unitRarityId minus one in Load, so the order must follow rarity ids 1 to 5.
  /// </summary>
  private string[] rarityArray = {"normal", "rare", "hr", "sr", "ur"};

  public Button buttonReturn;
  public Button buttonHome;
  [SerializeField]
  private GameObject CanvasModal;
  [SerializeField]
  private Button ButtonModalClose;

  [SerializeField]
  private GameObject resourceIcon;
  [SerializeField]
  private GameObject resourceIconMini;
  private bool resolution43 = false;

  string spriteSmedalName = "s_medal";
  string spriteRubyName = "ruby";
  string spriteBcoinName = "bcoin";

  // Use this for initialization
  void Awake()
  {
    // Every canvas tagged CanvasScreenSpace renders through the main camera.
    GameObject[] CanvasScreenSpace = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
    foreach (var canvas in CanvasScreenSpace)
    {
      canvas.GetComponent<Canvas>().worldCamera = Camera.main;
    }
    // A height-over-width ratio near 4:3 portrait switches these canvases to an 852 by 1136
    // reference resolution. For example, 1024 over 768 gives 1.333, and the reference resolution's
    // own ratio, 1136 / 852, is also about 1.333.
    float screenRatio = (float)Screen.height / (float)Screen.width;
    if (screenRatio > 1.32f && screenRatio < 1.34f)
    {
      resolution43 = true;
      foreach (var canvas in CanvasScreenSpace)
      {
        canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852, 1136);
      }
    }

    // Fills the modal for ruby using user.ruby, then removes every runtime listener on this
    // button, this one included. It therefore runs at most once, until the one-more listener adds
    // new handlers.
    this.buttonModalSingle.onClick.AddListener(delegate
    {
      CanvasModal.SetActive(true);
      buttonModalSingle.GetComponent<Button>().onClick.RemoveAllListeners();
      textModalTitle.text = "ルビーガチャ";
      textModalInfo.text = "ルビーを使ってルビーガチャを引きます。\nよろしいですか？";
      hasResource.text = "所持ルビー:";
      GameUtils.ChangeSprite(resourceIcon, "Sprites/" + spriteRubyName, spriteRubyName);
      GameUtils.ChangeSprite(resourceIconMini, "Sprites/" + spriteRubyName, spriteRubyName);

      GameUtils.ChangeSprite(buttonModalSingle.gameObject, "Sprites/Gacha/gacha_btn_ruby_1x", "gacha_btn_ruby_1x");
      GameUtils.ChangeSprite(buttonModalMulti.gameObject, "Sprites/Gacha/gacha_btn_ruby_11x", "gacha_btn_ruby_11x");

      hasResourceNum.text = user.ruby.ToString();
    });

    this.ButtonModalClose.onClick.AddListener(delegate
    {
      CanvasModal.SetActive(false);
    });

    // Both navigation buttons load their target view through CleanLoad with no extra parameters.
    buttonReturn.onClick.AddListener(() => ViewLoader.Instance.CleanLoad("GachaView"));
    buttonHome.onClick.AddListener(() => ViewLoader.Instance.CleanLoad("HomeView"));
  }
}
