/*
 * Hooks its Button at Awake so a click plays the cancel sound and hides the assigned Modal; with
 * no Modal set only the sound plays.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// モーダルCloseボタンの動きを規定するスクリプト.
/// </summary>
public class ButtonModalClose : MonoBehaviour
{

    public GameObject Modal;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_cancel");

            if (Modal != null)
            {
                Modal.SetActive(false);
            }
        });
    }
}
