/*
 * Pulls JSON from the resource and REST servers with HTTP.Request coroutines and turns it into
 * local data: notices and rewards that pass time filters and are not stored yet go to UserManager,
 * and bp.json decides whether data files are downloaded again. When bp.json's dbver is above the
 * DBVERSION PlayerPrefs value, GetAppDataInfo queues every file in dls on DownloadManager. Each
 * download callback writes its file under PPATH, extracts .7z archives and raises DBVERSION. The
 * callbacks and GetAppDataInfo's wait loop share isFinished, count and length. Get and Post yield
 * the request last so callers can read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HTTP;
using LitJson;
using Entity;

public class AppDataManager : SingletonMonoBehaviourFast<AppDataManager>
{
    /// <summary>
    /// Names appended to GameUtils.GetResourceURL() for the app data, common reward and notice JSON
    /// fetched below.
    /// </summary>
    public string appInfoJsonFilename = "bp.json";
    public string rewardsJsonFilename = "rewards.json";
    public string noticesJsonFilename = "notices.json";
    /// <summary>
    /// Result code of the latest lzma.doDecompress7zip call; DoDecompression treats anything but 1
    /// as a failure.
    /// </summary>
    public int lzres = 0;
    public int lzres2 = 0;
    public int lzres3 = 0;
    public int lzres4 = 0;
    public bool pass1 = false;
    public bool pass2 = false;

    public float t1 = 0;
    public float t = 0;


    public WWW www;

    /// <summary>
    /// Root for every download, backup and extraction path; it is filled in Awake, so the download
    /// and extraction methods need Awake to have run.
    /// </summary>
    public string PPATH;
    public string log;
    public bool compressionStarted = false;

    /// <summary>
    /// downloadStarted is set once every entry has been pushed to DownloadManager; downloadDone is
    /// set when any download callback runs, so it marks the first finished download, not all of
    /// them.
    /// </summary>
    public bool downloadStarted = false;
    public bool downloadDone = false;
    public long tsize;
    public byte[] buff;
    System.Threading.Thread th;
    public int progress = 0;

    /// <summary>
    /// Last parsed bp.json; download callbacks read its dbver later, after GetAppDataInfo has
    /// queued them.
    /// </summary>
    public AppDataInfo appDataInfo;

    /// <summary>
    /// Completion flag GetAppDataInfo waits on; set by its early exits, by OnError and by the
    /// callback that brings count up to length.
    /// </summary>
    public bool isFinished = false;

    /// <summary>
    /// Shape of bp.json as mapped by JsonMapper; only dbver and dls are read in this class.
    /// </summary>
    public class AppDataInfo
    {
        public int dbver;
        public string appvername;
        public int appverid;
        public string iosappvername;
        public int iosappverid;
        public int syncver;
        /// <summary>
        /// File names relative to both the resource URL and PPATH; a .7z name is extracted, and its
        /// name without .7z gives the matching database path.
        /// </summary>
        public string[] dls;

    }

    private void Awake()
    {
        PPATH = Application.persistentDataPath;
    }

    /// <summary>
    /// Asks the REST server's app/time endpoint through Get and yields the resulting HTTP.Request,
    /// or null if it cannot be read, as its own last value.
    /// </summary>
    public IEnumerator GetCurrentTime()
    {
        string url = GameUtils.GetRestURL() + "app/time";

        IEnumerator coroutine = AppDataManager.Instance.Get(url);
        yield return StartCoroutine(coroutine);
        HTTP.Request req = null;
        try
        {
            // Once the nested coroutine ends, Current is expected to hold the request Get yielded
            // last; a failed cast is logged and leaves req null.
            req = (HTTP.Request)coroutine.Current;
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return req;
    }

    public IEnumerator GetNotices()
    {
        string url = GameUtils.GetResourceURL() + noticesJsonFilename;

        HTTP.Request req = new HTTP.Request("GET", url);
        // Resource fetches wait at most 3 seconds, against 10 in Get and Post; on a request error
        // the coroutine only logs and saves nothing.
        req.timeout = 3;

        yield return req.Send();

        if(req.exception != null)
        {
			Debug.Log("get request error: " + req.exception.ToString());
			
			if (req.exception is System.TimeoutException)
				Debug.Log("Request timed out.");
			else
				Debug.Log("Exception occured in request.");
        } else
        {
            string noticesJson = req.response.Text;
            // A missing body, or one starting with <html>, is taken as no notice data and ends the
            // coroutine silently.
            if (noticesJson == null || noticesJson.StartsWith("<html>"))
            {
                yield break;
            }

            try
            {
                // Any exception in parsing or in the loop below, including a notice whose noticeId
                // is null (Nullable.Value throws), lands in the catch and drops the whole batch
                // before saving.
                List<UserNotice> userNotices = JsonMapper.ToObject<List<UserNotice>>(noticesJson);

                if (userNotices != null)
                {
                    List<UserNotice> uns = new List<UserNotice>();

                    foreach (UserNotice userNotice in userNotices)
                    {
                        // Notices already stored for this user are skipped, so repeated fetches
                        // add nothing twice.
                        UserNotice ur = UserManager.Instance.FindUserNoticeByNoticeId(userNotice.noticeId.Value);
                        if (ur == null)
                        {
                            long now = GameUtils.Now();
                            // Kept only once distributed and not yet ended: with now 1000,
                            // distTime 900 and endTime 950 the notice is skipped, while an endTime
                            // of null or 1200 keeps it.
                            if (userNotice.distTime != null && userNotice.distTime <= now)
                            {
                                if (userNotice.endTime != null && userNotice.endTime <= now)
                                {
                                    continue;
                                }

                                // 해당 유저의 생성 시간을 입혀준다.
                                userNotice.creationTime = now;

                                userNotice.updateTime = now;
                                userNotice.endTime = null;
                                userNotice.removed = 0;

                                uns.Add(userNotice);
                            }
                        }
                    }

                    // Runs even if no notice passed the filters, with an empty list.
                    UserManager.instance.SaveUserNotices(uns);

                    Debug.Log("get Success!!");
                    Debug.Log("returned data:" + req.response.Text);

                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                yield break;
            }
        }

        Debug.Log("WWW Done. " + url);
        yield return null;
    }


    public IEnumerator GetPersonalRewards()
    {
        // FindUser's result is used without a null check, so a user must exist before this
        // coroutine starts.
        User user = UserManager.Instance.FindUser();

        // The reward file is named after the user's userId under the resource URL.
        string url = GameUtils.GetResourceURL() + user.userId + ".json";
        HTTP.Request req = new HTTP.Request("GET", url);
        req.timeout = 3;

        yield return req.Send();

        if(req.exception != null)
        {
			Debug.Log("get request error: " + req.exception.ToString());
			
			if (req.exception is System.TimeoutException)
                Debug.Log("Request timed out.");
			else
                Debug.Log("Exception occured in request.");
        } else
        {
            string rewardJson = req.response.Text;
            if (rewardJson == null || rewardJson.StartsWith("<html>"))
            {
                yield break;
            }

            try
            {
                List<UserReward> userRewards = JsonMapper.ToObject<List<UserReward>>(rewardJson);

                if (userRewards != null)
                {
                    List<UserReward> urs = new List<UserReward>();

                    foreach (UserReward userReward in userRewards)
                    {
                        // Stored rewards are matched by both rewardId and itemId; a null itemId
                        // throws here and drops the batch in the catch.
                        UserReward ur = UserManager.Instance.FindUserRewardByRewardIdAntItemId(userReward.rewardId, userReward.itemId.Value);
                        if (ur == null)
                        {
                            long now = GameUtils.Now();
                            // Unlike notices, distTime must be strictly before now: with now 1000,
                            // a reward with distTime 1000 waits for a later fetch, while one with
                            // 999 passes.
                            if (userReward.distTime != null && userReward.distTime < now)
                            {
                                if (userReward.endTime != null && userReward.endTime <= now)
                                {
                                    continue;
                                }

                                // Stamps the owner, sets sync and removed to 0 and clears endTime
                                // before the list goes to SyncSaveUserRewards.
                                userReward.userId = user.userId;

                                // 해당 유저의 생성 시간을 입혀준다.
                                userReward.creationTime = now;

                                userReward.updateTime = now;
                                userReward.endTime = null;
                                userReward.sync = 0;
                                userReward.removed = 0;

                                urs.Add(userReward);
                            }
                        }
                    }

                    UserManager.instance.SyncSaveUserRewards(urs);

                    Debug.Log("get Success!!");
                    Debug.Log("returned data:" + req.response.Text);

                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                yield break;
            }
        }

        Debug.Log("WWW Done. " + url);
        yield return null;
    }

    public IEnumerator GetCommonRewards()
    {
        string url = GameUtils.GetResourceURL() + rewardsJsonFilename;
        HTTP.Request req = new HTTP.Request("GET", url);
        req.timeout = 3;
        
        yield return req.Send();

        if(req.exception != null)
        {
			Debug.Log("get request error: " + req.exception.ToString());
			
			if (req.exception is System.TimeoutException)
                Debug.Log("Request timed out.");
			else
                Debug.Log("Exception occured in request.");
        } else
        {
            string rewardJson = req.response.Text;
            if (rewardJson == null || rewardJson.StartsWith("<html>"))
            {
                yield break;
            }

            try
            {
                List<UserReward> userRewards = JsonMapper.ToObject<List<UserReward>>(rewardJson);

                if (userRewards != null)
                {
                    // The user is looked up only after parsing succeeds, because common rewards
                    // are filtered against the user's own creationTime.
                    User user = UserManager.Instance.FindUser();

                    List<UserReward> urs = new List<UserReward>();

                    foreach (UserReward userReward in userRewards)
                    {
                        UserReward ur = UserManager.Instance.FindUserRewardByRewardIdAntItemId(userReward.rewardId, userReward.itemId.Value);
                        if (ur == null)
                        {
                            long now = GameUtils.Now();
                            if (userReward.distTime != null && userReward.distTime < now)
                            {
                                // Gives only rewards distributed later than 86400 before the
                                // user's creationTime: with creationTime 100000, distTime 20000
                                // passes (13600 < 20000) but distTime 10000 does not.
                                if (user.creationTime - 86400 < userReward.distTime)
                                {
                                    if (userReward.endTime != null && userReward.endTime <= now)
                                    {
                                        continue;
                                    }

                                    userReward.userId = user.userId;

                                    // 해당 유저의 생성 시간을 입혀준다.
                                    userReward.creationTime = now;

                                    userReward.updateTime = now;
                                    userReward.endTime = null;
                                    userReward.sync = 0;
                                    userReward.removed = 0;

                                    urs.Add(userReward);
                                }
                            }
                        }
                    }

                    UserManager.instance.SyncSaveUserRewards(urs);

                    Debug.Log("get Success!!");
                    Debug.Log("returned data:" + req.response.Text);

                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                yield break;
            }
        }


        Debug.Log("WWW Done. " + url);
        yield return null;
    }


    /// <summary>
    /// Starts GetAppDataInfo without waiting; callers can poll isFinished to learn when it ends.
    /// </summary>
    public void SyncAppDataInfo()
    {
        StartCoroutine(GetAppDataInfo());
    }

    /// <summary>
    /// Returns only after isFinished is true: failures and the up-to-date case set it at once,
    /// while queued downloads leave it to the last callback, OnError or the count check in the wait
    /// loop.
    /// </summary>
    public IEnumerator GetAppDataInfo()
    {
        string url = GameUtils.GetResourceURL() + appInfoJsonFilename;

        HTTP.Request req = new HTTP.Request("GET", url);
        req.timeout = 3;

        yield return req.Send();

        if(req.exception != null)
        {
			Debug.Log("get request error: " + req.exception.ToString());
			
			if (req.exception is System.TimeoutException)
                Debug.Log("Request timed out.");
			else
                Debug.Log("Exception occured in request.");

            isFinished = true;
        } else
        {
            string bpjson = req.response.Text;


            try
            {
                // A body that is not valid JSON for AppDataInfo ends the coroutine with isFinished
                // set, leaving DBVERSION unchanged.
                appDataInfo = JsonMapper.ToObject<AppDataInfo>(bpjson);
            }
            catch (Exception e)
            {
                Debug.Log(e);
                isFinished = true;
                yield break;
            }

            // 기존 DB 버전보다 클 때만 Sync 한다.
			int dBversion = PlayerPrefs.GetInt ("DBVERSION", 0);
			// With DBVERSION 5, dbver 5 stops here and dbver 6 goes on to download; a null
			// appDataInfo skips this check and ends in the branch below.
			if (appDataInfo != null && dBversion >= appDataInfo.dbver) {
				isFinished = true;
				yield break;
			}

            // OnError ends the wait below early; OnAllFinish only logs.
            SingletonMonoBehaviourFast<DownloadManager>.Instance.OnError += OnError;
            SingletonMonoBehaviourFast<DownloadManager>.Instance.OnFinish += OnAllFinish;

            if (appDataInfo == null)
            {
                isFinished = true;
            }
            else
            {
                if (appDataInfo.dls == null)
                {
                    isFinished = true;
                }
                else
                {
                    // length is the number of entries, and count rises once per entry that is
                    // skipped or whose callback finishes; the wait loop ends when they meet.
                    length = appDataInfo.dls.Length;
                    if (appDataInfo.dls.Length == 0)
                    {
                        isFinished = true;
                    }

                    for (int i = 0; i < appDataInfo.dls.Length; i++)
                    {
                        string dlFilename = appDataInfo.dls[i];
                        // Empty names and names resolving outside PPATH count as done at once, so
                        // count can still reach length: dls of [a.db.7z, empty, ../x] leaves count
                        // 2 after the loop, and the one callback makes 3.
                        if (string.IsNullOrEmpty(dlFilename))
                        {
                            count++;
                            continue;
                        }
                        // Replace drops every .7z, so a.db.7z gives the database path a.db beside
                        // the archive.
                        string dbFilename = appDataInfo.dls[i].Replace(".7z", string.Empty);
                        string dlFilePath = System.IO.Path.Combine(PPATH, dlFilename);
                        string dbFilePath = System.IO.Path.Combine(PPATH, dbFilename);

                        if (!IsInsideDataPath(dlFilePath) || !IsInsideDataPath(dbFilePath))
                        {
                            Debug.Log("Skipping download outside data path: " + dlFilename);
                            count++;
                            continue;
                        }

                        // 기존 database file 백업, 완료 후 삭제..
                        if (System.IO.File.Exists(dlFilePath))
                        {
                            // File.Move throws if the destination exists, so a stale .old is
                            // removed before the current file is moved aside.
                            if (System.IO.File.Exists(dlFilePath + ".old"))
                            {
                                System.IO.File.Delete(dlFilePath + ".old");
                            }
                            System.IO.File.Move(dlFilePath, dlFilePath + ".old");
                        }

                        void Cb(WWW www)
                        {
                            downloadDone = true;

                            // FileMode.Create replaces any file left at dlFilePath with the
                            // downloaded bytes.
                            System.IO.FileStream fs = new System.IO.FileStream(dlFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                            try
                            {
                                fs.Write(www.bytes, 0, www.size);
                                fs.Flush();
                                Debug.Log(dlFilePath);

                                if (System.IO.File.Exists(dlFilePath + ".old"))
                                {
                                    System.IO.File.Delete(dlFilePath + ".old");
                                }

                                // The .7z mark may sit anywhere after the first character; a name
                                // starting with .7z is not extracted.
                                int idx = dlFilename.LastIndexOf(".7z");
                                if (idx > 0)
                                {
                                    // 압축을 해제하고, 압축 파일을 삭제..
                                    DoDecompression(dlFilename);

                                    if (System.IO.File.Exists(dbFilePath + ".old"))
                                    {
                                        System.IO.File.Delete(dbFilePath + ".old");
                                    }
                                }

                                // 성공했으면 저장..
                                if (PlayerPrefs.GetInt("DBVERSION", 0) < appDataInfo.dbver)
                                {
                                    // A throw from DoDecompression jumps to the catch before this
                                    // point, so DBVERSION rises only after the file is written
                                    // and, for archives, extracted.
                                    PlayerPrefs.SetInt("DBVERSION", appDataInfo.dbver);
                                }
                            }
                            catch (Exception e)
                            {
                                // Restores a .old copy only where the target path no longer
                                // exists; an existing file is left as is.
                                Debug.Log(e);
                                // 파일 복구..
                                if (!System.IO.File.Exists(dlFilePath) && System.IO.File.Exists(dlFilePath + ".old"))
                                {
                                    System.IO.File.Move(dlFilePath + ".old", dlFilePath);
                                }
                                if (!System.IO.File.Exists(dbFilePath) && System.IO.File.Exists(dbFilePath + ".old"))
                                {
                                    System.IO.File.Move(dbFilePath + ".old", dbFilePath);
                                }
                            }
                            finally
                            {
                                fs.Close();
                                fs.Dispose();
                                // count is raised in finally, so a failed write or extraction
                                // still counts toward length and cannot stall the wait loop.
                                count++;
                                if (count >= length)
                                {
                                    isFinished = true;
                                }
                            }
                        }

                        DownloadManager.Request downloadRequest = new DownloadManager.Request(GameUtils.GetResourceURL() + dlFilename, Cb);

                        SingletonMonoBehaviourFast<DownloadManager>.Instance.Push(downloadRequest);
                    }

                    downloadStarted = true;

                    SingletonMonoBehaviourFast<DownloadManager>.Instance.Excute();
                }

                Debug.Log("get Success!!");
                Debug.Log("returned data:" + req.response.Text);
            }
        }

        Debug.Log("WWW Done. " + url);

        // Polls once per frame; the count check is a second way out when every entry has been
        // counted, for example when all dls entries were empty or outside PPATH and no callback
        // ever runs.
        while (!isFinished)
        {
            yield return null;

            if (length > 0 && count >= length)
            {
                isFinished = true;
                break;
            }
        }
        
        yield return null;
    }

    void Update()
    {

    }

    void OnFinishDownload(WWW www)
    {

    }

    /// <summary>
    /// Entry total and done count shared by GetAppDataInfo's queuing loop, its download callbacks
    /// and its wait loop.
    /// </summary>
    int length;
    int count;

    /// <summary>
    /// Accepts only paths that resolve strictly below PPATH, so a dls name such as ../x cannot
    /// write outside it; an empty PPATH falls back to the current directory.
    /// </summary>
    private bool IsInsideDataPath(string path)
    {
        try
        {
            string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(PPATH) ? "." : PPATH);
            // The trailing separator keeps a sibling such as /data/app2/x from passing for the
            // base /data/app.
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                basePath += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(path);
            // Ordinal prefix match on resolved paths; the length test rejects the base directory
            // itself.
            return fullPath.StartsWith(basePath, StringComparison.Ordinal) && fullPath.Length > basePath.Length;
        }
        catch (Exception e)
        {
            // Paths that GetFullPath rejects, such as ones with invalid characters, count as
            // outside.
            Debug.Log(e);
            return false;
        }
    }

    /// <summary>
    /// Sets isFinished, so the wait in GetAppDataInfo ends even while other downloads are still
    /// queued.
    /// </summary>
    private void OnError(string error)
    {
        Debug.Log("-----------------------------------------------------------------");
        Debug.Log("Download Error");
        Debug.Log("-----------------------------------------------------------------");

        isFinished = true;
    }

    private void OnAllFinish()
    {
        Debug.Log("-----------------------------------------------------------------");
        Debug.Log("Download Done");
        Debug.Log("-----------------------------------------------------------------");
    }

    /// <summary>
    /// Extracts the archive into the PPATH root. A plugin exception is logged and rethrown, and a
    /// result code other than 1 is thrown, so the caller keeps no new version for data that was not
    /// extracted.
    /// </summary>
    public void DoDecompression(string filename)
    {
        string fname = PPATH + "/" + filename;
        // foldername and dbFilePath come from the first .7z in the name and are only logged.
        int idx = filename.IndexOf(".7z");
        string foldername = string.Empty;
        string dbFilePath = string.Empty;
        if (idx > 0)
        {
            foldername = filename.Remove(idx);
            dbFilePath = PPATH + "/" + foldername;
            Debug.Log(dbFilePath);
        }

        try
        {
            // Extracts into PPATH itself, not a subfolder named after the archive.
            lzres = lzma.doDecompress7zip(fname, PPATH + "/", true, true, null);
        }
        catch (Exception e)
        {
            Debug.Log(e);
            throw;
        }
        if (lzres != 1)
        {
            throw new System.IO.IOException("Decompression of " + filename + " failed: " + lzres);
        }
    }

    public void Decompress(string filename)
    {
        // Uses the overload that reports into progress and leaves the result in lzres without
        // checking it; compressionStarted is set only after the call returns.
        lzres = lzma.doDecompress7zip(PPATH + "/" + filename, PPATH + "/", ref progress, true, true, null);

        compressionStarted = true;
    }

    /// <summary>
    /// Generic GET with a JSON content type and a 10 second timeout; it yields the request last
    /// whatever the outcome, so callers must check exception and response.status themselves.
    /// </summary>
    public IEnumerator Get(string url)
    {
	        HTTP.Request request = new HTTP.Request("GET", url);
        request.headers.Add("Content-Type", "application/json; charset=UTF-8");

        // Timeout in seconds
        request.timeout = 10;


        yield return request.Send(); 

		if(request.exception != null)
		{
			Debug.Log("post request error: " + request.exception.ToString());
			if (request.exception is System.TimeoutException)
				Debug.Log("Request timed out.");
			else
				Debug.Log("Exception occured in request.");
		}
		else if (request.response.status != 200)
		{
			// A non-200 status is only logged; the request is still yielded to the caller.
			Debug.Log("post request code:" + request.response.status);
		}
		else
        {
            Debug.Log("post Success!!");
            Debug.Log("returned data:" + request.response.Text);
        }

        Debug.Log("WWW Done. " + url);

        yield return request;
    }


    /// <summary>
    /// Same flow as Get with json as the POST body; errors and non-200 statuses are only logged,
    /// and the request is yielded last for the caller to inspect.
    /// </summary>
    public IEnumerator Post(string url, string json)
    {

        byte[] postBytes = Encoding.Default.GetBytes(json);
        HTTP.Request r = new HTTP.Request("POST", url, postBytes);
        r.headers.Add("Content-Type", "application/json; charset=UTF-8");

        // Timeout in seconds
        r.timeout = 10;


        yield return r.Send(); 

        if(r.exception != null)
        {
			Debug.Log("post request error: " + r.exception.ToString());
			
			if (r.exception is System.TimeoutException)
                Debug.Log("Request timed out.");
			else
                Debug.Log("Exception occured in request.");
        } else if(r.response.status != 200)
        {
            Debug.Log("post request code:" + r.response.status);
        } else
        {
            Debug.Log("post Success!!");
            Debug.Log("returned data:" + r.response.Text);
        }

        Debug.Log("WWW Done. " + url);

        yield return r;
    }
}
