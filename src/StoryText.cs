/*
 * Undoes what StoryButton opens: at Start it hooks TutorialBackButton so a click hides HomeView's
 * SCCanvas, when HomeView exists, and then destroys this story text object.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryText : MonoBehaviour
{

    void Start()
    {

        // A TutorialBackButton object must already exist when Start runs.
        var Bbutton = GameObject.Find("TutorialBackButton");
        var button = Bbutton.GetComponent<Button>();

        //④ クリックした際のメソッドに登録する
        button.onClick.AddListener(() =>
        {
            //戻ったときホームビューのハンバーガーも消されてしまう.
           
            GameObject go = GameObject.Find("HomeView");
            if(go != null)
            {
                var sC = go.transform.FindChild("SCCanvas");

                sC.gameObject.SetActive(false);             //ハンバーガーメニューを消す

            }

            GameObject.Destroy(this.gameObject);        //ストーリーテキストの破壊.
        });
    }

    }
