/*
 * Runs a paged tutorial built from prefabs under Resources UI/Tutorial. SetTutorials must be
 * called first: it picks a 4:3 variant when the aspect fits, fires StartAction, creates every page
 * as a hidden child and shows the first through CreateTutorial. CreateTutorial activates the page
 * at currentIndex and, one frame later, rebinds the back, retry, close and skip buttons found by
 * name to act on that page. Finishing the last page or closing fires EndAction and destroys this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TutorialController : MonoBehaviour
{
    private GameObject[] tutorialList;
    private int currentIndex;
    /// <summary>
    /// StartAction runs in SetTutorials before pages load; EndAction runs just before this object
    /// is destroyed.
    /// </summary>
    public System.Action StartAction;
    public System.Action EndAction;

    private bool resolution43 = false;

    private List<GameObject> goList;

    private Camera modalCamera;

    public void SetTutorials(string baseName)
    {
        string key_baseName = baseName;
        // Height over width: a portrait 768 by 1024 screen gives 1024/768 = 1.333, so the key
        // gains the suffix 43.
        float screenAspect = (float)Screen.height / (float)Screen.width;

        if (1.32f < screenAspect && screenAspect < 1.34f)
        {
            key_baseName += "43";
            resolution43 = true;
        }

        // A ModalCamera object must exist before this call.
        modalCamera = GameObject.Find("ModalCamera").GetComponent<Camera>();

        if (StartAction != null)
        {
            StartAction();
        }

        // Pages are shown in the order LoadAll returns them.
        tutorialList = Resources.LoadAll<GameObject>("UI/Tutorial/" + key_baseName);

        // リソースからtutorialを順に読み込んで起動前に全て生成しておく
        goList = new List<GameObject>();
        foreach (var tutorial in tutorialList)
        {
            var go = GameObjectUtility.AddChild(this.gameObject, tutorial, false);
            goList.Add(go);
            // Every tagged canvas in the scene is rechecked after each page is created, so a
            // missing camera is filled with the modal camera and, on 4:3, the reference size is
            // set.
            var canvasList = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
            foreach(var canvas in canvasList)
            {
                if(canvas.GetComponent<Canvas>().worldCamera == null)
                {
                    canvas.GetComponent<Canvas>().worldCamera = modalCamera;
                }
                if (resolution43)
                {
                    canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852, 1136);
                }
            }
            var canvasComponent = go.GetComponentsInChildren<Canvas>();
            foreach(var canvas in canvasComponent)
            {
                canvas.sortingLayerName = "Default";
            }
            // Pages start hidden so only the one CreateTutorial activates is visible.
            go.SetActive(false);
        }
        currentIndex = 0;
        CreateTutorial();
    }

    public void SetTutorial()
    {

    }

    public void CreateTutorial()
    {
        // Requires SetTutorials to have filled goList and currentIndex to be within it.
        GameObject go = goList[currentIndex];
        go.SetActive(true);

        if (go.GetComponent<Button>() != null)
        {
            // Clearing first keeps revisits through back or retry from stacking a second advance
            // handler.
            go.GetComponent<Button>().onClick.RemoveAllListeners();
            go.GetComponent<Button>().onClick.AddListener(delegate
            {
                currentIndex++;
				// With three pages, clicking index 2 makes currentIndex 3, which is not below 3,
				// so EndAction runs and the object is destroyed.
				if(tutorialList.Length > currentIndex)
				{
                CreateTutorial();
				}
				else
				{
                if (EndAction != null)
                {
                    EndAction();
                }
				Destroy(this.gameObject);
				}

                go.gameObject.SetActive(false);
            });
        }


        // create時には動的生成したボタンに関数を登録できない
        SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitOneFrame(delegate
        {
            // Each lookup has its own try, so a failure binding one button is logged and the
            // others are still bound.
            try
            {
                // GameObject.Find only sees active objects, so inactive pages' buttons are not
                // picked up.
                GameObject backButton = GameObject.Find("TutorialBackButton");

                if (backButton != null)
                {
                    backButton.GetComponent<Button>().onClick.RemoveAllListeners();
                    backButton.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        // Backing up from the first page keeps it shown.
                        if (currentIndex > 0)
                        {
                            currentIndex--;
                            CreateTutorial();
                            // go is the page captured when this handler was bound; it is hidden
                            // after the earlier page is shown.
                            go.SetActive(false);
                        }
                    });
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }

            try
            {
                GameObject retryButton = GameObject.Find("TutorialRetryButton");
                if (retryButton != null)
                {
                    retryButton.GetComponent<Button>().onClick.RemoveAllListeners();
                    retryButton.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        // If the current page is already the first, it is hidden and then shown
                        // again, staying visible.
                        currentIndex = 0;
                        go.SetActive(false);
                        CreateTutorial();
                    });
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }

            try
            {
                GameObject closeButton = GameObject.Find("TutorialCloseButton");
                if (closeButton != null)
                {
                    closeButton.GetComponent<Button>().onClick.RemoveAllListeners();
                    closeButton.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        
                        // Close ends from any page, with the same EndAction call as finishing the
                        // last page.
                        if (EndAction != null)
                        {
                            EndAction();
                        }
                        GameObject.Destroy(this.gameObject);
                    });
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }

            try
            {
                GameObject skipbutton = GameObject.Find("TutorialSkipbutton");
                if (skipbutton != null)
                {
                    skipbutton.GetComponent<Button>().onClick.RemoveAllListeners();
                    skipbutton.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        // Skip lands on the last page instead of ending, so finishing still goes
                        // through that page's click.
                        currentIndex = tutorialList.Length - 1;
                        go.SetActive(false);
                        CreateTutorial();
                    });
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        });
    }
}
