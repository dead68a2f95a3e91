/*
 * At Start it registers a click handler on its Button that, when a HomeView object exists, shows
 * HomeView's SCCanvas child and spawns the StoryText prefab from Resources.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryButton : MonoBehaviour
{
	
	void Start ()
    {
	    
        var button = this.gameObject.GetComponent<Button>();

        //④ クリックした際のメソッドに登録する
        button.onClick.AddListener(() =>
        {
            //⑤ クリックした際に実行する処理
            var ho = GameObject.Find("HomeView");
            if(ho != null)
            {
                var s =  ho.transform.FindChild("SCCanvas");
                s.gameObject.SetActive(true);

                var skr = Instantiate(Resources.Load<GameObject>("UI/Tutorial/Story/StoryText"));
            }
        });

    }
}
