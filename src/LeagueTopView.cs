/*
 * Prepares this view's screen-space canvases when it wakes. On open it reports a screen hit and
 * then calls Load with the view's parameters; on resume it calls only Load.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeagueTopView : View {

  void Awake() {
    GameObject[] cgs = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
    foreach (GameObject go in cgs) {
      go.GetComponent<Canvas>().worldCamera = Camera.main;
    }

    // Height over width: a 768x1024 portrait screen gives 1.333, which falls inside the narrow
    // band, so every tagged canvas switches to the 852x1136 reference resolution.
    float handleSize = ((float)Screen.height) / ((float)Screen.width);
    if (handleSize > 1.32f && handleSize < 1.34f) {
      foreach (GameObject go in cgs) {
        go.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852f, 1136f);
      }
    }
  }

  // Use this for initialization
  void Start() {

  }

  // ------------------------------------------------------------------------------
  // Protected/Private methods

  protected override void OnOpen(params object[] parameters) {
    GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
    Load(parameters);
  }

  protected override void OnResume(params object[] parameters) {
    Load(parameters);
  }

  private void Load( params object[] parameters ) {

  }

}
