/*
 * Registers the device with Google Cloud Messaging, keeps the returned registration ID in
 * PlayerPrefs and uploads it to the game server once a user exists. Start clears the stored ID and
 * send flag, then requests registration, and the success event only copies the ID into a field.
 * Update polls every frame, first moving that field into PlayerPrefs and, on a later frame,
 * raising the send flag and starting SendRegistrationId once a user with an ID is found. The
 * coroutine logs in and posts the ID, resetting the flag to 0 after an exception or a 401 so that
 * Update tries again.
 */
using Entity;
using LitJson;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GCM(Google Cloud Messaging) からレジストレーションIDを取得し、PlayerPrefsで保存および取得する
/// </summary>
public class NotificationManager : SingletonMonoBehaviourFast<NotificationManager>
{
	//	GCM(Google Cloud Messaging) での RegistrationID 発行のときに使われる
	private string SENDER_ID = "YOUR_GCM_SENDER_ID";

	//	RegistrationID の送信が完了したかどうかを返す
	private bool tokenSent;

	//	レジストレーションIDの保存
	private string registrationId;

	private Entity.User user;

	void Start()
	{

		tokenSent = false;

		// Resetting the ID to "0" on each launch makes Update treat it as unsaved, so the next
		// registration result is stored and sent again.
		PlayerPrefs.SetString("REGISTRATION_ID", "0");
		PlayerPrefs.SetInt("REGISTRATION_ID_SEND_FLAG", 0);

		//GCM(Google Cloud Messaging) にプッシュ通知の受付を登録する
		GoogleCloudMessaging.register(SENDER_ID);
		GoogleCloudMessaging.setPushNotificationDefaultValueForKey("subtitle", string.Empty);
		GoogleCloudMessaging.setPushNotificationDefaultValueForKey("title","ベルセルクパーティー");

	}

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps the static event from calling into a
	/// disabled instance.
	/// </summary>
	void OnEnable()
	{
		// listen for registration success events
		GoogleCloudMessagingManager.registrationSucceededEvent += registrationSucceededEvent;
	}

	void OnDisable()
	{
		// remove listeners
		GoogleCloudMessagingManager.registrationSucceededEvent -= registrationSucceededEvent;
	}

	//GCM success
	void registrationSucceededEvent(string registrationId)
	{
		Debug.Log("registrationSucceededEvent: " + registrationId);
		// The ID is only held in this field; Update copies it into PlayerPrefs on a later frame.
		this.registrationId = registrationId;
	}

   /// <summary>
   /// サーバーにレジストレーションIDを送信する
   /// </summary>
   /// <param name="registrationId"></param>
   /// <returns></returns>
	public IEnumerator SendRegistrationId(string userId,string registrationId)
    {
		// The login coroutine finishes before the token is read into the URL below.
		yield return StartCoroutine(UserManager.Instance.Login());


        string url = GameUtils.GetRestURL() + "user/registration/save?t=" + GameDataManager.GetToken() + "&u=" + userId;
        RequestItem<Entity.UserRegistrationId> requestItem = new RequestItem<Entity.UserRegistrationId>();
        UserRegistrationId urid = new UserRegistrationId();

        urid.userId = userId;
        urid.registrationId = registrationId;
        requestItem.item = urid;

        // The body is the request wrapper serialised to JSON, with the user ID and registration ID
        // inside item.
        string json = JsonMapper.ToJson(requestItem);

        var coroutine = AppDataManager.Instance.Post(url, json);
        yield return StartCoroutine(coroutine);

        HTTP.Request httpRequest = null;
        try
        {
            // After the Post coroutine ends, its last yielded value is taken as the request; a
            // failed cast is logged and leaves httpRequest null.
            httpRequest = (HTTP.Request)coroutine.Current;
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }


        // When no request object was obtained, the flag is left as Update set it, at 1.
        if (httpRequest == null)
        {
        }
        else if (httpRequest.exception != null)
        {
            if (httpRequest.exception is System.TimeoutException) //timeout
            {
                Debug.Log("Request timed out.");
            }
            else //general
            {
                Debug.Log("Exception occured in request.");
            }
            // Clearing the flag makes Update start another send on a later frame.
            PlayerPrefs.SetInt("REGISTRATION_ID_SEND_FLAG", 0);
        }
        else if (httpRequest.response.status == 401)
        {
            PlayerPrefs.SetInt("REGISTRATION_ID_SEND_FLAG", 0);
        }
        else
        {
            // Every status other than 401 is treated as a successful send.
            PlayerPrefs.SetInt("REGISTRATION_ID_SEND_FLAG", 1);
            Debug.Log("returned data:" + httpRequest.response.Text);
            Debug.Log("post Success!!");
        }
        // The request is yielded last so a caller running this coroutine can read it from Current.
        yield return httpRequest;
    }

    /// <summary>
    /// サーバーにデバイストークンを送信する
    /// </summary>
    /// <param name="deviceToken"></param>
    /// <returns></returns>
	public IEnumerator SendDeviceToken(string userId, string deviceToken)
    {
        yield return null;
    }

    void Update()
    {
        //RegistrationID が保存されていない時は取得したものを保存する
        if (PlayerPrefs.GetString("REGISTRATION_ID","0") == "0")
        {
            if (!string.IsNullOrEmpty(registrationId))
            {
                Debug.Log("RegistrationId = " + registrationId);
				PlayerPrefs.SetString("REGISTRATION_ID", registrationId);
            }
        }
        else
        {
            if (PlayerPrefs.GetInt("REGISTRATION_ID_SEND_FLAG",0) == 0)
            {
                if (user == null)
                {
                    // The user is cached once found, so later frames skip the lookup.
                    user = UserManager.Instance.FindUser();
                }
                if (user != null && user.userId != null)
                {
                    //サーバーにレジストレーションIDを送信する
					PlayerPrefs.SetInt("REGISTRATION_ID_SEND_FLAG", 1);

                    // The flag was raised before this call, so frames that run while the request
                    // is pending do not start a second send.
                    StartCoroutine(SendRegistrationId(user.userId, PlayerPrefs.GetString("REGISTRATION_ID","0")));
                }
            }
        }
    }
}
