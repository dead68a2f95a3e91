/*
 * Builds a list of tip buttons and opens the chosen tip in a modal. LoadTips asks TipManager for
 * the tips of one type and adds a button for each under content. Each button fills either the text
 * modal or the image modal, chosen by modalTypeId. An optional tutorial button, added first, runs
 * the start action, destroys this list and spawns a tutorial controller under the parent. The
 * close button also destroys the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TipList : MonoBehaviour
{
	[SerializeField]
	UnityEngine.Object tipButton;

	[SerializeField]
	Button closeButotn;

	[SerializeField]
	GameObject content;

	[SerializeField]
	TipModal modal;

    [SerializeField]
    TipModal imageModal;

	[SerializeField]
	Text textHeader;

	private List<Entity.Tip> tips;

	private void Awake ()
	{
		// Requires a Canvas on this object.
		GetComponent<Canvas> ().sortingLayerName = "UI";
		if (closeButotn != null) {
			closeButotn.onClick.AddListener (() => {
				Destroy (gameObject);
			});
		}
	}

	public void SetHeader (string text)
	{
		textHeader.text = text;
	}

	public void LoadTips (int tipsTypeId, bool isShowTutorial = false, string tutorialName = "", Action startAction = null)
	{
		if (isShowTutorial) {
			var button = content.AddChild ("UI/Tutorial/TutorialButton", true).GetComponent<Button> ();
			button.onClick.AddListener (() => {
				if (startAction != null) {
					startAction();
				}
				Destroy (gameObject);
				// transform can still be read here because Destroy takes effect at the end of the
				// frame.
				var go = transform.parent.gameObject.AddChild ("UI/Tutorial/TutorialController", true);
				var tutorialCtrl = go.GetComponent<TutorialController> ();
				tutorialCtrl.SetTutorials (tutorialName);            
			});
		}

		tips = TipManager.Instance.FindTips (tipsTypeId);
        for (int i = 0; i < tips.Count; i++) {
	    	GameObject child = content.AddChild (tipButton, false);
	    	var button = child.GetComponent<Button> ();
    		button.GetComponentInChildren<Text> ().text = tips [i].tipName;
            // Copied into locals so each listener captures its own tip's values.
            var title = tips[i].tipName;
            var text = tips[i].content;
            int? modalTypeId = tips[i].modalTypeId;
            // A null modalTypeId is not equal to 1, so tips without a type use the text modal.
            bool isImageModal = modalTypeId == 1;
            button.onClick.AddListener(() => {
                if(isImageModal) {
                    imageModal.SetImage(title, text);
                    imageModal.gameObject.SetActive(true);
                } else {
                    modal.SetText(title, text);
                    modal.gameObject.SetActive(true);
                }
		    });
		}
	}
}
