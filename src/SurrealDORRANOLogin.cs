/*
 * Keeps a persistent Unity object that signs the player in to Google Play Games, then talks to a
 * rewards server through static coroutines. Every request follows one pattern: fill a small
 * request class, serialise it with JsonUtility, encrypt it with SendReady, POST the base64 text,
 * and read a JSON reply. The reply's result field decides whether PlayerPrefs markers are written.
 * Static fields carry state between the coroutines: DORRANOPlayer gates every server call, and
 * DetermineDORRANOStatus and UserProfileGet fill gender and PossessionRound, which UpdateAllGifts
 * waits on before granting level-based gifts.
 */
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Text;
//--------------------------

using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms.GameCenter;

using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

using UnityEngine.UI;

/// <summary>
/// The instance part handles Play Games sign-in and its callbacks. Nearly everything else is static
/// and runs as a coroutine on a MonoBehaviour that the caller supplies or that starts it.
/// </summary>
public class SurrealDORRANOLogin : MonoBehaviour {

    /// <summary>
    /// Request shape with a screen name, time text, a reason and a device id.
    /// </summary>
    public class DORRANOUserInfo
    {
        public string screenName;
        public string gmt;
        public string reason;
        public string deviceID;
    }

    /// <summary>
    /// Body for AdvanceRound. Only the time and deviceID are sent, and deviceID holds the social
    /// user name.
    /// </summary>
    public class DORRANOAdcanceRoundInfo
    {
        public string gmt;
        public string deviceID;

    }

    /// <summary>
    /// Reply to the screen-name lookup in DetermineDORRANOStatus. Its result decides whether the
    /// player counts as known, and its gender selects the gift sets in UpdateAllGifts.
    /// </summary>
    public class DORRANOFromGooglePlayUserInfo
    {
        public string created;
        public int funCoins;
        public string result;
        public string screenName;
        public string gender;
    }

    /// <summary>
    /// Body for PostTrophies. trophyCodes holds one code such as cmh-1, and the sender leaves
    /// screenName unset.
    /// </summary>
    public class DORRANOUserTrophiesInfo
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string trophyCodes;
    }

    /// <summary>
    /// Body for PostChatMessage. chatRoom is always filled with the same fixed room name.
    /// </summary>
    public class DORRANOUserChatInfo
    {
        public string screenName;
        public string gmt;
        public string chatRoom;
        public string deviceID;
        public string message;
    }

    /// <summary>
    /// Body for AwardDORRANOPet, naming the pet to grant.
    /// </summary>
    public class DORRANOPetInfo
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string pet;
    }

    /// <summary>
    /// Body for AwardRandomPossession. The server chooses an item from possessionGroup, such as
    /// crossheart20.
    /// </summary>
    public class DORRANORandomPossessionInfo
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string possessionGroup;
    }

    /// <summary>
    /// Reply to AwardRandomPossession. Only result and possessionDescription are read, and the
    /// description goes into the chat message on success.
    /// </summary>
    public class DORRANORandomPossessionResponse
    {
        public string deviceID;
        public string possessionCode;
        public string possessionDescription;
        public string possessionGroup;
        public string screenName;
        public string gmt;

        public string result;

    }

    /// <summary>
    /// Body for AwardPossession, naming one exact possession code.
    /// </summary>
    public class DORRANOPossessionInfo
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string possessionCode;
    }

    /// <summary>
    /// Body for UserProfileSet, carrying one key/value pair for the user's server profile.
    /// </summary>
    public class DORRANOUserProfileInfoSetRequest
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string key;
        public string value;
    }

    /// <summary>
    /// Body for UserProfileGet. The key names the stored value, for example CrossMy for the
    /// prestige round.
    /// </summary>
    public class DORRANOUserProfileInfoGetRequest
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string key;
    }

    /// <summary>
    /// Reply to the profile calls. value arrives as text; UserProfileGet treats "0" as missing and
    /// otherwise parses it as an integer for CrossMy.
    /// </summary>
    public class DORRANOUserProfileInfoResponse
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string key;
        public string value;

        public string result;

    }

    /// <summary>
    /// Minimal reply shape for calls that only need a result. Callers compare it lower-cased, so
    /// Success and success both match.
    /// </summary>
    public class DORRANOResponse
    {
        public string result;

    }

    /// <summary>
    /// Gift sets for each 20-level tier, indexed by the loop index in UpdateAllGifts. The male and
    /// female sets differ only in the 61-80 tier. Entries named rat, swan or guineapig go to the
    /// pet endpoint; all others go to the possession endpoint.
    /// </summary>
    public static string[] MaleOneTo20GiftSet = { "background-B01236", "foreground-F01070", "vehicle-V01059" };
    public static string[] MaleTwentyOneTo40GiftSet = { "foreground-F01070", "foreground-F02069", "foreground-F03069" };
    public static string[] MaleFortyOneto60GiftSet = { "vehicle-V01059", "background-B02234", "background-B03234" };
    public static string[] MaleSixtyOneto80GiftSet = { "background-B01237", "cosplay-M02036", "cosplay-M03036" };
    /// <summary>
    /// angelfish is not in the pet name list, so if it were picked it would go out as a possession,
    /// while swan and guineapig go out as pets.
    /// </summary>
    public static string[] MaleEightyOneto100GiftSet = { "swan", "angelfish", "guineapig" };

    public static string[] FemaleOneTo20GiftSet = { "background-B01236", "foreground-F01070", "vehicle-V01059" };
    public static string[] FemaleTwentyOneTo40GiftSet = { "foreground-F01070", "foreground-F02069", "foreground-F03069" };
    public static string[] FemaleFortyOneTo60GiftSet = { "vehicle-V01059", "background-B02234", "background-B03234" };
    public static string[] FemaleSixtyOneto80GiftSet = { "background-B01237", "cosplay-F02036", "cosplay-F03036" };
    public static string[] FemaleEightyOneto100GiftSet = { "swan", "angelfish", "guineapig" };

    /// <summary>
    /// Starts true and becomes false when DetermineDORRANOStatus finds "found" in the lookup
    /// result. Every server coroutine checks it and sends nothing while it is false.
    /// </summary>
    public static bool DORRANOPlayer = true;
    /// <summary>
    /// Set true by PrintName once the social user name is non-empty.
    /// </summary>
    public static bool GooglePlayAuthenticated = false;

    /// <summary>
    /// True while a PostTrophies call is between its wait loop and its finally block, so trophy
    /// posts go one at a time. iTrophyPostingAttempt only numbers the posts in the log.
    /// </summary>
    public static bool InTrophyPosting = false;
    public static int iTrophyPostingAttempt = 0;
    /// <summary>
    /// Same one-at-a-time flag for PostChatMessage, except that a waiting chat post gives up
    /// waiting after three seconds.
    /// </summary>
    public static bool InChatPosting = false;
    /// <summary>
    /// Value written under a pet's name in PlayerPrefs whenever AwardDORRANOPet records that pet as
    /// granted.
    /// </summary>
    public static int PetRound = 0;
    /// <summary>
    /// Prestige round loaded from the CrossMy profile key. A value of 0 selects the first-pass
    /// gifts in UpdateAllGifts and 1 or more selects the random prestige gifts. It is also stored
    /// as the value of possession markers and prefixes the per-round keys.
    /// </summary>
    public static int PossessionRound = 0;
    /// <summary>
    /// Set true once UserProfileGet reads a CrossMy value that is 0 (treated as missing) or greater
    /// than 0.
    /// </summary>
    public static bool PrestigeLevelConfirmed = false;

    public static bool SubscriptionStatusChecked = false;

    /// <summary>
    /// Today's hidden level, from 1 to 100, picked by SubscriptionCheker. It stays 0 until then, so
    /// it cannot match LastCompletedLevel's starting value of -1.
    /// </summary>
    public static int iHiddenLevel = 0;

    public static bool ResettingLevels = false;

    /// <summary>
    /// Starts at -1, so the hidden-level check in UpdateAllGifts fails until a real level number is
    /// written here.
    /// </summary>
    public static int LastCompletedLevel = -1;

    /// <summary>
    /// Pet granted together with the subscription puzzle when the hidden level is completed in
    /// round 0.
    /// </summary>
    public static string SubscriptionGift = "blackswan";

    /// <summary>
    /// Possession granted for the hidden level in round 0, chosen by gender. Both genders get the
    /// same code.
    /// </summary>
    public static string SubscriptionMalePuzzle = "vehicle-V02056";
    public static string SubscriptionFemalePuzzle = "vehicle-V02056";


    /// <summary>
    /// Last non-negative MaxPlayableLevel passed to UpdateAllGifts.
    /// </summary>
    public static int MaxCurrentAvailableLevel = 0;

    /// <summary>
    /// SubscriptionCheker polls this every frame and does nothing until it becomes true.
    /// </summary>
    public static bool Subscriber = false;

    // Use this for initialization
    void Start () {
		// don't destroy onload and do the G+ log on
		DontDestroyOnLoad(this.gameObject);
        // Sign-in starts before the subscription coroutine. That coroutine reads
        // Social.Active.localUser, which Activate in SocialStyleLogon points at Play Games.
        SocialStyleLogon();
        StartCoroutine(SubscriptionCheker());
	}

    /// <summary>
    /// Once Subscriber is true, picks the hidden level for the current local day and caches it. The
    /// first yield defers the work by a frame, and the loop polls every frame with no timeout.
    /// </summary>
    IEnumerator SubscriptionCheker()
    { yield return 0;
        //wait for subscription status to ret
        while(!Subscriber)
        { yield return 0; }

        // The seed mixes a hash of the user name with the clock ticks truncated to int, so picks
        // vary between launches. The PlayerPrefs cache below is what keeps a day's pick stable.
        UnityEngine.Random.InitState(Animator.StringToHash(Social.Active.localUser.userName) + (int)System.DateTime.Now.Ticks);
        // The key is the local date written as month, day and four-digit year digits. Each day
        // gets its own PlayerPrefs entry, and entries from past days remain.
        string sDateCheck = System.DateTime.Now.ToString("MMddyyyy");
        // If today's key already exists, the stored level is reused and no random pick is made.
        if(PlayerPrefs.HasKey(sDateCheck))
        { iHiddenLevel = PlayerPrefs.GetInt(sDateCheck); }
        else
        { 
            //chooose day-level
            float fBiastmp = UnityEngine.Random.Range(0.0f,1.0f);
            // Weighted pick: a roll of at most 0.2 gives 1-20, at most 0.5 gives 1-50, and
            // anything higher gives 1-100, because the integer Range upper bound is exclusive. For
            // example, a roll of 0.35 fails the first test and passes the second, giving a level
            // from 1 to 50. Low levels are therefore more likely, since level 5 can come from any
            // branch.
            int iOutOf = -1;
            if(fBiastmp <= 0.2f)
            { iOutOf = UnityEngine.Random.Range(1,21); }
            else if(fBiastmp <= 0.5f)
            { iOutOf = UnityEngine.Random.Range(1,51); }
            else
            { iOutOf = UnityEngine.Random.Range(1,101); }
            iHiddenLevel = iOutOf;
            // Stored so that later launches on the same day reuse this level instead of rolling a
            // new one.
            PlayerPrefs.SetInt(sDateCheck,iHiddenLevel);
        }

        //debug test
        if(Social.Active.localUser.userName == "chesstest")
        {iHiddenLevel = 1;}
    }
    // Update is called once per frame
    void Update () {
		
	}

    /// <summary>
    /// Turns request JSON into the base64 text the server expects. The plaintext bytes are
    /// encrypted with TripleDES in ECB mode under a key derived from the key phrase. The out
    /// parameter receives the UTF-8 plaintext bytes, not the ciphertext, and every caller in this
    /// class discards it.
    /// </summary>
    public static string SendReady(string source, out byte[] bb)
    {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
            // Compute the key hash.
            string sKeyPhrase = "ENCRYPTION_KEY_PLACEHOLDER";
            // MD5 yields 16 bytes, which TripleDES accepts as a two-part key, so the key phrase
            // can be any length.
            byte[] keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(sKeyPhrase)); 

            des.Key = keyArray;
            // ECB uses no IV, so the same key phrase is all that is needed to reverse it. Padding
            // stays at the provider default, PKCS7, so input of any length encrypts.
            des.Mode = CipherMode.ECB;  

            byte[] Buffer = Encoding.UTF8.GetBytes(source);
            bb = Buffer;
            // TransformFinalBlock encrypts the whole buffer in one call, and base64 turns the
            // result into text for the POST body.
            string encrypted = Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(Buffer, 0, Buffer.Length));
        
            return encrypted;

    }

    /// <summary>
    /// Posts one chat line for this user. It waits up to three seconds for a previous chat post to
    /// finish; after that it proceeds anyway and only logs the timeout, so two posts can then be in
    /// flight together.
    /// </summary>
    public static IEnumerator PostChatMessage(string sMessage)
    {
        
        yield return 0;
        float fWaitTime = Time.time;
        // Time.time is scaled game time, so the three-second limit stretches or stops with
        // Time.timeScale.
        while (InChatPosting && (Time.time - fWaitTime) < 3.0f)
        { yield return 0; }
        if ((Time.time - fWaitTime) >= 3.0f)
        {
            Debug.LogWarning("chat was timing out for message " + sMessage + " at " + DateTime.Now);
        }

        // Taken after the wait and released in finally, which runs when the iterator finishes or
        // an exception leaves it.
        InChatPosting = true;
        try
        {
            if (!DORRANOPlayer)
            {
                Debug.LogWarning("non DORRANO player for message " + sMessage + " at " + DateTime.Now);
            }
            if (DORRANOPlayer)
            {
                Debug.LogWarning("DORRANO player for message " + sMessage + " at " + DateTime.Now);
                SurrealDORRANOLogin.DORRANOUserChatInfo ourDORRANOUserInfo = new DORRANOUserChatInfo();
                // deviceID is filled with the social user name rather than a hardware value. The
                // same holds in every request builder in this class.
                ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
                // UTC time as text, in the current culture's default DateTime format.
                ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
                ourDORRANOUserInfo.chatRoom = "crossHearten";
                ourDORRANOUserInfo.message = sMessage;
           
                string sIn = UnityEngine.JsonUtility.ToJson(ourDORRANOUserInfo);
                // The encrypted base64 text becomes the POST body, and the plaintext-bytes out
                // value is discarded.
                string sOut = SurrealDORRANOLogin.SendReady(sIn, out _);

                string sURL = "http://api.rewards.example/rewards/sendChat";
                Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
                Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + DateTime.Now);
                // Post with a string body sends it as form-encoded data. The using block disposes
                // the request when the block exits, including when the coroutine ends early.
                using (UnityWebRequest www = UnityWebRequest.Post(sURL, sOut))
                {
                    // Yielding the send operation suspends until the request completes, so the
                    // isDone loop below normally exits at once.
                    yield return www.Send();

                    if (www.isError)
                    {
                        Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                    }
                    else
                    {

                        while (!www.isDone)
                        {
                            yield return 0;
                        }
                    }

                    // Only a non-error response is parsed. On a network or HTTP error the method
                    // just logs and returns.
                    if (!www.isError)
                    {
                        Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);

                        Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);

                        DORRANOResponse responseInfo = UnityEngine.JsonUtility.FromJson<DORRANOResponse>(www.downloadHandler.text);
                        // Anything other than success, including an unexpected reply, is only
                        // logged, and no retry follows.
                        if (responseInfo.result.ToLower() != "success")
                        {
                            Debug.LogWarning("cant update chat for " + ourDORRANOUserInfo.deviceID + " at " + DateTime.Now);
                        }

                        else
                        {
                            Debug.LogWarning("Updated chat for " + ourDORRANOUserInfo.deviceID + " at " + DateTime.Now);
                        }
                    }
                }
            }
        }
        finally
        {
            InChatPosting = false;
        }
    }

    /// <summary>
    /// Looks up the screen name tied to the social user and sets DORRANOPlayer and gender from the
    /// reply. UpdateAllGifts cannot finish until this sets gender. This method loads
    /// PossessionRound first, so the gifting branch already sees the right round.
    /// </summary>
    public static IEnumerator DetermineDORRANOStatus()
    {
        yield return 0;
        if (DORRANOPlayer)
        {

            string sTestAvi = Social.Active.localUser.userName;

            // The lookup is a GET request with the social user name as the last path segment.
            string sURL = "http://api.rewards.example/rewards/screenNameFromGPN/" + sTestAvi;
            Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
            using (UnityWebRequest www = UnityWebRequest.Get(sURL))
            {
                yield return www.Send();


                if (www.isError)
                {
                    Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                }
                else
                {
                    while (!www.isDone)
                    {
                        yield return 0;
                    }
                }
                if (!www.isError)
                {
                    Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);
                    Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);
                    // A 404 reply, like a request error, leaves DORRANOPlayer true and gender
                    // unset. UpdateAllGifts then keeps waiting, except in the Windows editor.
                    if (www.responseCode != 404)
                    {
                        DORRANOFromGooglePlayUserInfo ourDORRANOUserInfo = UnityEngine.JsonUtility.FromJson<DORRANOFromGooglePlayUserInfo>(www.downloadHandler.text);
                        // Contains matches any result that includes found, such as not found. Such
                        // a reply marks the player as unknown and switches off every later server
                        // call.
                        if (ourDORRANOUserInfo.result.Contains("found"))
                        {

                            Debug.LogWarning("Couldn't find " + Social.Active.localUser.userName + " on Tornetra at " + DateTime.Now);
                            DORRANOPlayer = false;
                        }
                        else
                        {
                            Debug.LogWarning("Found " + ourDORRANOUserInfo.screenName + " from " + Social.Active.localUser.userName + " at " + DateTime.Now);
                            // Yielding the nested iterator runs UserProfileGet to completion
                            // first, so PossessionRound and PrestigeLevelConfirmed are set from
                            // CrossMy before gender releases UpdateAllGifts.
                            yield return UserProfileGet("CrossMy");
                            Debug.LogWarning("possession round " + PossessionRound + " at " + DateTime.Now);
                            // Setting gender last is what lets a waiting UpdateAllGifts continue.
                            gender = ourDORRANOUserInfo.gender;
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Callback for the ReportProgress calls in UpdateAllGifts. It only logs, and since each caller
    /// writes its PlayerPrefs marker before reporting, a failed report is not repeated.
    /// </summary>
    public static void DorranoGoogleAchievementsReportingCallback(bool bSuccess)
    {
        Debug.LogWarning("received callback from achievement report, success was " + bSuccess + " at " + DateTime.Now);
    }

    /// <summary>
    /// Gender text from the lookup. UpdateAllGifts waits until it is non-empty, then uses the male
    /// sets for any value starting with a lower-case m and the female sets otherwise.
    /// </summary>
    public static string gender;

  
    /// <summary>
    /// Holds the gift set of the most recent tier UpdateAllGifts checked.
    /// </summary>
    public static string[]  CurrentGiftSet;
    /// <summary>
    /// Grants level-based rewards for the given highest playable level, starting child coroutines
    /// on caller. In round 0 it walks tiers at 20, 40, 60, 80 and 100; in later rounds it requests
    /// one random item per reached tier per round. It then may turn on prestige and rewards today's
    /// hidden level. Passing -1 leaves MaxCurrentAvailableLevel unchanged and reaches no tier
    /// threshold, except for the chesstest name.
    /// </summary>
    public static IEnumerator UpdateAllGifts(int MaxPlayableLevel, MonoBehaviour caller)
    {

        yield return 0;

        // In the Windows editor gender is forced here, so the wait below does not block.
        if(Application.platform == RuntimePlatform.WindowsEditor)
        { gender = "male"; }

        // Polls every frame, with no timeout, until DetermineDORRANOStatus or the editor branch
        // supplies gender.
        while(gender == null || gender == string.Empty)
        {
            yield return 0;
        }

        Debug.LogWarning("MAX playable is " + MaxPlayableLevel + " gender is " + gender + "  Social is " + Social.Active.localUser.userName + " Round is " + PossessionRound + " at " + System.DateTime.Now);
        if(MaxPlayableLevel > -1)
        { MaxCurrentAvailableLevel = MaxPlayableLevel; }

        //don't just build on loop
        if (PossessionRound < 1)
        {
            Debug.LogWarning("entering gift loop for BEFORE prestige at " + System.DateTime.Now);
            // The bound of 1 lets only index 0 run, so each tier grants the first entry of its
            // set. For example, a male player at level 45 gets background-B01236 and trophy cmh-1
            // from the 20 tier, and foreground-F01070 and cmh-2 from the 40 tier. Tiers 60 and up
            // are skipped.
            for (int iAllGiftIndex = 0; iAllGiftIndex < 1; iAllGiftIndex++)
            {

                yield return 0;

                if (iAllGiftIndex > PossessionRound)
                { break; }

                Debug.LogWarning("Checking levels for gifting with index " + iAllGiftIndex + " at " + System.DateTime.Now);

                //level granting, note that the gift checks should be SEQUENTIAL and check NON THE STRING VALUE -- the PP is sufficient
                if (gender != string.Empty && gender != null)
                {

                    // The user name chesstest qualifies for every tier regardless of level.
                    if (MaxPlayableLevel >= 20 || Social.Active.localUser.userName == "chesstest")
                    {
                        CurrentGiftSet = gender.StartsWith("m")
                            ? SurrealDORRANOLogin.MaleOneTo20GiftSet : SurrealDORRANOLogin.FemaleOneTo20GiftSet;

                        string sGiftOn = string.Empty;
                        // The index guard keeps the lookup inside the three-entry sets. Beyond
                        // index 2 the gift stays an empty string.
                        if(iAllGiftIndex < 3)
                        { sGiftOn = CurrentGiftSet[iAllGiftIndex]; }


                        Debug.LogWarning("checking levels and achievements for > 20  at " + System.DateTime.Now);
                        // The marker is written before the report, so each tier's achievement is
                        // reported at most once per device, whatever the callback says.
                        if (!PlayerPrefs.HasKey("CgkI2q6W1OkLEAIQAQ"))
                        {
                            PlayerPrefs.SetString("CgkI2q6W1OkLEAIQAQ", "granted");
                            Social.Active.ReportProgress("CgkI2q6W1OkLEAIQAQ", 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }
                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel + " 20 slot at " + System.DateTime.Now);
                            // Trophy codes are posted on every call, with no local marker.
                            // PostTrophies sends them one at a time after the given delay: 0 s
                            // here, then 1, 6, 6 and 10 seconds for the later tiers.
                            caller.StartCoroutine(PostTrophies("cmh-1", 0.0f));
                            
                            // These three names go to AwardDORRANOPet and all others to
                            // AwardPossession. Both write a PlayerPrefs key named after the gift
                            // when they record a grant, and that key stops the gift being
                            // requested again.
                            if(sGiftOn != "rat" && sGiftOn != "swan" && sGiftOn != "guineapig")
                            {
                                if(!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardPossession(sGiftOn, 1.0f, caller)); }
                            }
                            else
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet(sGiftOn, 1.0f, caller)); }
                            }
                        }
                    }
                }
                //across games awaits -- do something at each turn

                yield return 0;
                // Each tier yields a frame first, which spreads the checks over several frames.
                if (gender != string.Empty && gender != null)
                {

                    // Same steps as the 20 tier, using the 21-40 set and trophy cmh-2.
                    if (MaxPlayableLevel >= 40 || Social.Active.localUser.userName == "chesstest")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ?
                            SurrealDORRANOLogin.MaleTwentyOneTo40GiftSet : SurrealDORRANOLogin.FemaleTwentyOneTo40GiftSet;

                        string sGiftOn = string.Empty;
                        if (iAllGiftIndex < 3)
                        { sGiftOn = CurrentGiftSet[iAllGiftIndex]; }
                       
                        if (!PlayerPrefs.HasKey("CgkI2q6W1OkLEAIQAg"))
                        {
                            PlayerPrefs.SetString("CgkI2q6W1OkLEAIQAg", "granted");
                            Social.Active.ReportProgress("CgkI2q6W1OkLEAIQAg", 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }
                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel + " 40 slot at " + System.DateTime.Now);

                            caller.StartCoroutine(SurrealDORRANOLogin.PostTrophies("cmh-2", 1.0f));
                            if (sGiftOn != "rat" && sGiftOn != "swan" && sGiftOn != "guineapig")
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardPossession(sGiftOn, 1.0f, caller)); }
                            }
                            else
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet(sGiftOn, 1.0f, caller)); }
                            }
                        }
                    }
                }
                //across games awaits
                yield return 0;

                if (gender != string.Empty && gender != null)
                {

                    // Same steps, using the 41-60 set and trophy cmh-3 after six seconds.
                    if (MaxPlayableLevel >= 60 || Social.Active.localUser.userName == "chesstest")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ?
                            SurrealDORRANOLogin.MaleFortyOneto60GiftSet : SurrealDORRANOLogin.FemaleFortyOneTo60GiftSet;

                        string sGiftOn = string.Empty;
                        if (iAllGiftIndex < 3)
                        { sGiftOn = CurrentGiftSet[iAllGiftIndex]; }

                        if (!PlayerPrefs.HasKey("CgkI2q6W1OkLEAIQAw"))
                        {
                            PlayerPrefs.SetString("CgkI2q6W1OkLEAIQAw", "granted");
                            Social.Active.ReportProgress("CgkI2q6W1OkLEAIQAw", 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }
                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel + " 61 slot at " + System.DateTime.Now);

                            caller.StartCoroutine(SurrealDORRANOLogin.PostTrophies("cmh-3", 6.0f));
                            if (sGiftOn != "rat" && sGiftOn != "swan" && sGiftOn != "guineapig")
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardPossession(sGiftOn, 1.0f, caller)); }
                            }
                            else
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet(sGiftOn, 1.0f, caller)); }
                            }
                        }
                    }
                }
                //across games awaits
                yield return 0;
                if (gender != string.Empty && gender != null)
                {

                    // Same steps, using the 61-80 set, the only tier whose male and female items
                    // differ.
                    if (MaxPlayableLevel >= 80 || Social.Active.localUser.userName == "chesstest")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ? 
                            SurrealDORRANOLogin.MaleSixtyOneto80GiftSet : SurrealDORRANOLogin.FemaleSixtyOneto80GiftSet;

                        string sGiftOn = string.Empty;
                        if (iAllGiftIndex < 3)
                        { sGiftOn = CurrentGiftSet[iAllGiftIndex]; }
                       
                        if (!PlayerPrefs.HasKey("CgkI2q6W1OkLEAIQBA"))
                        {
                            PlayerPrefs.SetString("CgkI2q6W1OkLEAIQBA", "granted");
                            Social.Active.ReportProgress("CgkI2q6W1OkLEAIQBA", 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }
                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel + " 81 slot at " + System.DateTime.Now);

                            caller.StartCoroutine(SurrealDORRANOLogin.PostTrophies("cmh-4", 6.0f));
                            if (sGiftOn != "rat" && sGiftOn != "swan" && sGiftOn != "guineapig")
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardPossession(sGiftOn, 1.0f, caller)); }
                            }
                            else
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet(sGiftOn, 1.0f, caller)); }
                            }
                        }
                    }
                }
                //across games awaits
                yield return 0;

                if (gender != string.Empty && gender != null)
                {

                    // At index 0 both 81-100 sets give swan, which goes to AwardDORRANOPet along
                    // with trophy cmh-5.
                    if (MaxPlayableLevel >= 100 || Social.Active.localUser.userName == "chesstest")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ?
                            SurrealDORRANOLogin.MaleEightyOneto100GiftSet : SurrealDORRANOLogin.FemaleEightyOneto100GiftSet;

                        string sGiftOn = string.Empty;
                        if (iAllGiftIndex < 3)
                        { sGiftOn = CurrentGiftSet[iAllGiftIndex]; }
                       
                        if (!PlayerPrefs.HasKey("CgkI2q6W1OkLEAIQBQ"))
                        {
                            PlayerPrefs.SetString("CgkI2q6W1OkLEAIQBQ", "granted");
                            Social.Active.ReportProgress("CgkI2q6W1OkLEAIQBQ", 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }
                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel + " 100 slot at " + System.DateTime.Now);

                            caller.StartCoroutine(SurrealDORRANOLogin.PostTrophies("cmh-5", 10.0f));
                            if (sGiftOn != "rat" && sGiftOn != "swan" && sGiftOn != "guineapig")
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardPossession(sGiftOn, 1.0f, caller)); }
                            }
                            else
                            {
                                if (!PlayerPrefs.HasKey(sGiftOn))
                                { caller.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet(sGiftOn, 1.0f, caller)); }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Prestige rounds: each reached tier requests a random item from its group, at most
            // once per round.
            Debug.LogWarning("In MAIN PRESTIGE  at " + System.DateTime.Now);
            if (MaxPlayableLevel >= 20 || Social.Active.localUser.userName == "chesstest")
            {
                //prestige gift
                string sPed = PossessionRound.ToString() + ".crossheart20";

                // The key combines round and group, so round 2 gives 2.crossheart20.
                // AwardRandomPossession writes it only on success, so a failed grant is requested
                // again on the next call. All reached tiers start together with the same
                // one-second delay.
                if(!PlayerPrefs.HasKey(sPed))
                { caller.StartCoroutine(SurrealDORRANOLogin.AwardRandomPossession("crossheart20", sPed, 1.0f, caller)); }
            }
            //across games awaits
            if (MaxPlayableLevel >= 40 || Social.Active.localUser.userName == "chesstest")
            {
                //prestige gift
                string sPed = PossessionRound.ToString() + ".crossheart40";

                if (!PlayerPrefs.HasKey(sPed))
                { caller.StartCoroutine(SurrealDORRANOLogin.AwardRandomPossession("crossheart40", sPed, 1.0f, caller)); }
            }

            if (MaxPlayableLevel >= 60 || Social.Active.localUser.userName == "chesstest")
            {
                //prestige gift
                string sPed = PossessionRound.ToString() + ".crossheart60";

                if (!PlayerPrefs.HasKey(sPed))
                { caller.StartCoroutine(SurrealDORRANOLogin.AwardRandomPossession("crossheart60", sPed, 1.0f, caller)); }
            }
            if (MaxPlayableLevel >= 80 || Social.Active.localUser.userName == "chesstest")
            {
                //prestige gift
                string sPed = PossessionRound.ToString() + ".crossheart80";

                if (!PlayerPrefs.HasKey(sPed))
                { caller.StartCoroutine(SurrealDORRANOLogin.AwardRandomPossession("crossheart80", sPed, 1.0f, caller)); }
            }
            if (MaxPlayableLevel >= 100 || Social.Active.localUser.userName == "chesstest")
            {
                //prestige gift
                string sPed = PossessionRound.ToString() + ".crossheart100";

                if (!PlayerPrefs.HasKey(sPed))
                { caller.StartCoroutine(SurrealDORRANOLogin.AwardRandomPossession("crossheart100", sPed, 1.0f, caller)); }
            }
        }

        //prestige level count check to STOP MULTIPLE HITS
        bool bCheckPrestigeForChesstest = Application.platform == RuntimePlatform.WindowsEditor
            || ((Social.Active.localUser.userName == "chesstest" || Social.Active.localUser.userName == "prestige_tester")
            && MaxPlayableLevel >= 1);
        // In the Windows editor, or for the two tester names at level 1 or above, prestige is
        // offered without reaching level 100.
        if (MaxPlayableLevel >= 100 || bCheckPrestigeForChesstest)
        {
            //prestige gift
            PrestigeSetter thisSceneSetter = FindObjectOfType<PrestigeSetter>();
            // Only a PrestigeSetter present in the current scene is used; without one, nothing
            // happens.
            if (thisSceneSetter != null)
            { thisSceneSetter.TurnOnPrestige(); }
        }

        //check for hidden level and then for possession code
        Debug.LogWarning("LastCompleted " + LastCompletedLevel + " and hidden " + iHiddenLevel + " at " + DateTime.Now);
        // The hidden-level reward can only match after both values have been set, since they start
        // at -1 and 0.
        if (LastCompletedLevel == iHiddenLevel)
        {
            // Round 0 grants the subscription puzzle and pet. No PlayerPrefs check is made before
            // these two requests; AwardPossession and AwardDORRANOPet record the grants
            // themselves.
            if (PossessionRound == 0)
            {
                //first go round
                caller.StartCoroutine(SurrealDORRANOLogin.AwardPossession(gender.StartsWith("m") 
                    ? SurrealDORRANOLogin.SubscriptionMalePuzzle : SurrealDORRANOLogin.SubscriptionFemalePuzzle, 1.0f, caller));
                caller.StartCoroutine(SurrealDORRANOLogin.AwardDORRANOPet(SurrealDORRANOLogin.SubscriptionGift, 1.0f, caller));
            }
            else if (PossessionRound >= 1)
            {
                //loop gets perpetual crud
                if (DateTime.Now.Month >= 3 || DateTime.Now.Year > 2018)
                {
                    // Along with the per-round key, a month key is built from the month number
                    // followed directly by the year digits, with no separator.
                    string sPed = PossessionRound.ToString() + ".crossheartsub";
                    string sPedMonthKey = DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString();

                    //don't give out these too many times a month
                    if (!PlayerPrefs.HasKey(sPed) && !PlayerPrefs.HasKey(sPedMonthKey))
                    {
                        // Waits for the award inline so the per-round key can be checked
                        // afterwards. Only a successful grant writes the month key, so a failed
                        // request can be tried again within the same month. Together the two keys
                        // allow one such gift per round and one per month.
                        yield return SurrealDORRANOLogin.AwardRandomPossession("crossheartsub", sPed, 1.0f, caller);
                        if (PlayerPrefs.HasKey(sPed))
                        { PlayerPrefs.SetString(sPedMonthKey, sPedMonthKey); }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Asks the server to grant a pet after one frame plus fSeconds. Any reply other than the four
    /// listed failures stores PetRound under the pet's name; that includes success and unexpected
    /// text. Callers check that marker before asking again.
    /// </summary>
    public static IEnumerator AwardDORRANOPet (string petName, float fSeconds, MonoBehaviour caller)
    {
        yield return 0;
        yield return new WaitForSeconds(fSeconds);
        if (DORRANOPlayer)
        {

            DORRANOPetInfo ourDORRANOUserInfo = new DORRANOPetInfo();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.pet = petName;

            string sIn = UnityEngine.JsonUtility.ToJson(ourDORRANOUserInfo);
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out _);

            string sURL = "http://api.rewards.example/rewards/awardPet";
            Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + DateTime.Now);
            using (UnityWebRequest www = UnityWebRequest.Post(sURL, sOut))
            {
                yield return www.Send();


                if (www.isError)
                {
                    Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                }
                else
                {
                    while (!www.isDone)
                    {
                        yield return 0;
                    }
                }

                if (!www.isError)
                {
                    Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);
                    Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);
                    // The lower-cased result chooses the branch, so letter case in the reply does
                    // not matter.
                    DORRANOResponse responseInfo = UnityEngine.JsonUtility.FromJson<DORRANOResponse>(www.downloadHandler.text);

                    switch (responseInfo.result.ToLower())
                    {
                        case "unknown":
                        case "user not found":
                        case "reached limit":
                        case "pet code not found":
                            {
                                Debug.LogWarning("pet award for " + petName + " failed at " + DateTime.Now);
                                // For alpaca alone, reached limit also writes the marker so it is
                                // not requested again. Other failures leave no marker, so later
                                // calls request the pet again.
                                if(petName == "alpaca" && !PlayerPrefs.HasKey(petName))
                                {
                                    if (responseInfo.result.ToLower() == "reached limit")
                                    { PlayerPrefs.SetInt(petName, PetRound); }
                                }
                                break;
                            }
                        default:
                            {
                                PlayerPrefs.SetInt(petName, PetRound);
                                Debug.LogWarning("Set pet round to " + PetRound + " for " + petName + " at " + DateTime.Now);
                                break;
                            }
                    }
                }
            }
        }



    }

    /// <summary>
    /// Grants one exact possession after one frame plus fSeconds. Only a success reply writes the
    /// possession code as a PlayerPrefs key holding PossessionRound and posts a chat line. Any
    /// other reply is logged and leaves no marker.
    /// </summary>
    public static IEnumerator AwardPossession(string possessionCode, float fSeconds, MonoBehaviour caller)
    {
        yield return 0;
        yield return new WaitForSeconds(fSeconds);
        if (DORRANOPlayer)
        {

            DORRANOPossessionInfo ourDORRANOUserInfo = new DORRANOPossessionInfo();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.possessionCode = possessionCode;

            string sIn = UnityEngine.JsonUtility.ToJson(ourDORRANOUserInfo);
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out _);

            string sURL = "http://api.rewards.example/rewards/awardPossession";
            Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + DateTime.Now);
            using (UnityWebRequest www = UnityWebRequest.Post(sURL, sOut))
            {
                yield return www.Send();

                if (www.isError)
                {
                    Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                }
                else
                {

                    while (!www.isDone)
                    {
                        yield return 0;
                    }
                }

                if (!www.isError)
                {
                    Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);
                    Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);
                    DORRANOResponse responseInfo = UnityEngine.JsonUtility.FromJson<DORRANOResponse>(www.downloadHandler.text);

                    switch (responseInfo.result.ToLower())
                    {
                        case "success":
                            {
                           
                                // The chat post runs as its own coroutine on caller, so it does
                                // not hold up this one, and it queues behind any chat already
                                // posting.
                                caller.StartCoroutine(PostChatMessage("earned a trophy and a new gift for finishing a set in prestige level " + PossessionRound));

                                // UpdateAllGifts checks this key, so the possession is not
                                // requested again from this device.
                                PlayerPrefs.SetInt(possessionCode, PossessionRound);
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("failed to grant possession " + possessionCode + " at " + DateTime.Now);
                                break;
                            }
                    }
                }
            }
        }


    }



    /// <summary>
    /// Requests a random item from possessionGroupCode after one frame plus fSeconds. On success it
    /// posts the server's item description to chat and writes two PlayerPrefs keys; any other reply
    /// is only logged. sKey is the caller's per-round marker, such as 2.crossheart40.
    /// </summary>
    public static IEnumerator AwardRandomPossession(string possessionGroupCode, string sKey, float fSeconds, MonoBehaviour caller)
    {
        yield return 0;
        yield return new WaitForSeconds(fSeconds);
        if (DORRANOPlayer)
        {

            DORRANORandomPossessionInfo ourDORRANOUserInfo = new DORRANORandomPossessionInfo();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.possessionGroup = possessionGroupCode;

            string sIn = UnityEngine.JsonUtility.ToJson(ourDORRANOUserInfo);
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out _);

            string sURL = "http://api.rewards.example/rewards/awardRandomPossession";
            Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + DateTime.Now);
            using (UnityWebRequest www = UnityWebRequest.Post(sURL, sOut))
            {
                yield return www.Send();

                if (www.isError)
                {
                    Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                }
                else
                {

                    while (!www.isDone)
                    {
                        yield return 0;
                    }
                }

                if (!www.isError)
                {
                    Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);
                    Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);
                    // Parsed with the richer reply shape so the item description can be quoted in
                    // chat.
                    DORRANORandomPossessionResponse responseInfo = UnityEngine.JsonUtility.FromJson<DORRANORandomPossessionResponse>(www.downloadHandler.text);

                    switch (responseInfo.result.ToLower())
                    {
                        case "success":
                            {
                                //chat stuff
                                caller.StartCoroutine(PostChatMessage("earned a " + responseInfo.possessionDescription + " for finishing a set in prestige level " + PossessionRound));

                                // The group key is overwritten on every success. The per-round
                                // sKey is what callers check.
                                PlayerPrefs.SetInt(possessionGroupCode, PossessionRound);
                                PlayerPrefs.SetString(sKey, "yes");
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("failed to grant possession " + possessionGroupCode + " at " + DateTime.Now);
                                break;
                            }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores one key/value pair in the user's server profile. No local state changes, and a
    /// failure is only logged.
    /// </summary>
    public static IEnumerator UserProfileSet(string key, string value)
    {
        yield return 0;
        if (DORRANOPlayer)
        {

            DORRANOUserProfileInfoSetRequest ourDORRANOUserInfo = new DORRANOUserProfileInfoSetRequest();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.key = key;
            ourDORRANOUserInfo.value = value;

            string sIn = UnityEngine.JsonUtility.ToJson(ourDORRANOUserInfo);
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out _);

            string sURL = "http://api.rewards.example/rewards/userProfileSet";
            Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + DateTime.Now);
            using (UnityWebRequest www = UnityWebRequest.Post(sURL, sOut))
            {
                yield return www.Send();

                if (www.isError)
                {
                    Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                }
                else
                {

                    while (!www.isDone)
                    {
                        yield return 0;
                    }
                }

                if (!www.isError)
                {
                    Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);
                    Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);
                    DORRANOUserProfileInfoResponse responseInfo = UnityEngine.JsonUtility.FromJson<DORRANOUserProfileInfoResponse>(www.downloadHandler.text);
                    // A non-success result is logged, and the value is not sent again.
                    if (responseInfo.result.ToLower() != "success")
                    {
                        Debug.LogWarning("Failed to update key " + key + " for player " + Social.Active.localUser.userName + " at " + DateTime.Now);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads one key from the user's server profile. For CrossMy it sets PossessionRound and
    /// PrestigeLevelConfirmed; for other keys it only logs the value. In the Windows editor the
    /// request uses the chesstest id.
    /// </summary>
    public static IEnumerator UserProfileGet(string key)
    {
        yield return 0;
        if (DORRANOPlayer)
        {
            DORRANOUserProfileInfoGetRequest ourDORRANOUserInfo = new DORRANOUserProfileInfoGetRequest();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            if(Application.platform == RuntimePlatform.WindowsEditor)
            { ourDORRANOUserInfo.deviceID = "chesstest"; }
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.key = key;

            string sIn = UnityEngine.JsonUtility.ToJson(ourDORRANOUserInfo);
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out _);

            string sURL = "http://api.rewards.example/rewards/userProfileGet";
            Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + DateTime.Now);
            using (UnityWebRequest www = UnityWebRequest.Post(sURL, sOut))
            {
                yield return www.Send();

                if (www.isError)
                {
                    Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                }
                else
                {

                    while (!www.isDone)
                    {
                        yield return 0;
                    }
                }

                if (!www.isError)
                {
                    Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);
                    Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);
                    // The value is only looked at after the result is success, so a failed read
                    // leaves PossessionRound unchanged.
                    DORRANOUserProfileInfoResponse responseInfo = UnityEngine.JsonUtility.FromJson<DORRANOUserProfileInfoResponse>(www.downloadHandler.text);
                    if (responseInfo.result.ToLower() != "success")
                    {
                        Debug.LogWarning("Failed to GET key " + key + " for player " + Social.Active.localUser.userName + " at " + DateTime.Now);
                    }
                    else if(responseInfo.value == "0")
                    {
                        // A value of 0 is treated as missing. For CrossMy this pins the round to 0
                        // and still marks it confirmed.
                        Debug.LogWarning("got value of ZERO, likely NOT FOUND for key " + key + " for player " + Social.Active.localUser.userName + " at " + DateTime.Now);
                        switch (key)
                        {
                            case "CrossMy":
                                {

                                    //ensure to NOT set the prestige level badly ever ever
                                    SurrealDORRANOLogin.PossessionRound = 0;
                                    SurrealDORRANOLogin.PrestigeLevelConfirmed = true;
                                    break;

                                }
                            default: { break; }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("got value of " + responseInfo.value + " for key " + key + " for player " + Social.Active.localUser.userName + " at " + DateTime.Now);
                        switch (key)
                        {
                            case "CrossMy":
                                {

                                    // int.Parse throws on non-numeric text, which ends this
                                    // coroutine. A value of 2 sets round 2 and confirms it; a
                                    // negative value sets the round but leaves it unconfirmed.
                                    SurrealDORRANOLogin.PossessionRound = int.Parse(responseInfo.value);
                                    if(SurrealDORRANOLogin.PossessionRound > 0)
                                    { SurrealDORRANOLogin.PrestigeLevelConfirmed = true; }
                                    break;

                                }
                            default: { break; }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks the server to advance the prestige round. StartCoroutine runs the body up to its first
    /// yield immediately, so ResettingLevels is already true when the call returns, and finally
    /// sets it false again when the coroutine ends.
    /// </summary>
    public static IEnumerator AdvanceRound()
    {
        ResettingLevels = true;
        try
        {
            yield return 0;
            if (DORRANOPlayer)
            {

                // Only the user name and time are sent, and the server decides the new round.
                DORRANOAdcanceRoundInfo ourDORRANOUserInfo = new DORRANOAdcanceRoundInfo();
                ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
                ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();

                string sIn = UnityEngine.JsonUtility.ToJson(ourDORRANOUserInfo);
                string sOut = SurrealDORRANOLogin.SendReady(sIn, out _);

                string sURL = "http://api.rewards.example/rewards/mprAdvanceRound";
                Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
                Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + DateTime.Now);
                using (UnityWebRequest www = UnityWebRequest.Post(sURL, sOut))
                {
                    yield return www.Send();

                    if (www.isError)
                    {
                        Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                    }
                    else
                    {
                        while (!www.isDone)
                        {
                            yield return 0;
                        }
                    }

                    if (!www.isError)
                    {
                        Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);
                        Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);
                        DORRANOResponse responseInfo = UnityEngine.JsonUtility.FromJson<DORRANOResponse>(www.downloadHandler.text);

                        Debug.LogWarning("response was " + www.downloadHandler.text + " at " + DateTime.Now);
                        // Success is judged by searching the raw reply text, not the parsed
                        // result. Either way only a log line follows, and PossessionRound is not
                        // changed here.
                        if (www.downloadHandler.text.ToLower().Contains( "success" ))
                        {
                            Debug.LogWarning("resetting the levels on mp round at " + DateTime.Now);
                        }
                        else
                        {

                            Debug.LogWarning("couldnt reset levels at " + DateTime.Now);
                        }
                    }
                }
            }
        }
        finally
        {
            ResettingLevels = false;
        }
    }

    /// <summary>
    /// Starts Play Games with a default configuration and activates it, which makes it
    /// Social.Active for every later Social call. It then begins authentication with AuthentiCheck
    /// as the callback. InitializeInstance has to come before Activate.
    /// </summary>
    void SocialStyleLogon()
    { 
        Debug.LogWarning("Starting social logon at " + DateTime.Now);
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        PlayGamesPlatform.Instance.Authenticate(AuthentiCheck );
    }

    /// <summary>
    /// Hands PrintName to the game thread whether or not sign-in succeeded, because the plugin may
    /// call back on another thread and the Unity APIs used next need the main thread.
    /// </summary>
    public void AuthentiCheck(bool bSuccess)
    {
        Debug.LogWarning("In authenticheck with success " + bSuccess + " at " + DateTime.Now );

        GooglePlayGames.OurUtils.PlayGamesHelperObject.RunOnGameThread(
            () => // don't need PrintName unless we're logged in, THEN we can print ok
            {
                PrintName();

            }
        );
    }

    /// <summary>
    /// Starts the achievement listing chain. If a user name is now present, it also posts a start
    /// line to chat and marks Google Play as authenticated; an empty name is taken as not signed
    /// in.
    /// </summary>
    public void PrintName()
    {
        Debug.LogWarning("name is " + Social.localUser.userName + " at " + DateTime.Now);
        // Descriptions load first, and their callback then loads the player's own achievements.
        Social.LoadAchievementDescriptions(ListAchievementDescriptions);
        //on the first time, we don't see this name; this only works after authenticheck successfulness -- which the game CANNOT tell!!
        if (Social.localUser.userName != null && Social.localUser.userName != string.Empty)
        {
            // Goes through the same one-at-a-time chat path as the award messages.
            StartCoroutine(SurrealDORRANOLogin.PostChatMessage(" started Cross My Heart adventure"));
            GooglePlayAuthenticated = true;
        }
        else
        {
            Debug.LogWarning("Not sure if authenticated name is " + Social.localUser.userName + " at " + DateTime.Now);
        }
    }

    /// <summary>
    /// Logs each achievement title, then requests the player's achievement states, which
    /// ListMyAchievements handles.
    /// </summary>
    public void ListAchievementDescriptions(IAchievementDescription[] aList)
    {
        foreach (IAchievementDescription a in aList)
        {
            Debug.LogWarning("achieven: " + a.title + " at " + DateTime.Now);
        }
        Social.Active.LoadAchievements(ListMyAchievements);
    }

    public void RevealAchiavementSuccess(bool bSuccess)
    {
        Debug.LogWarning("achievement revealed with " + bSuccess + " at " + DateTime.Now);
    }
    /// <summary>
    /// For each achievement at exactly zero percent, reports 0 progress, which the Play Games
    /// plugin treats as a request to reveal it.
    /// </summary>
    public void ListMyAchievements(IAchievement[] myList)
    {
        foreach (IAchievement i in myList)
        {
            Debug.LogWarning("I achieved " + i.id + i.percentCompleted + " at " + DateTime.Now);
            if (i.percentCompleted == 0.0)
            {
                Social.Active.ReportProgress(i.id, 0.0f, RevealAchiavementSuccess);
            }
        }

    }



    /// <summary>
    /// Posts trophy codes after one frame plus the given delay, then waits with no timeout while
    /// another trophy post holds InTrophyPosting. The flag is taken after the delay, so posts
    /// started together go out in whatever order they get past the wait.
    /// </summary>
    public static IEnumerator PostTrophies(string sTrophies, float fSecondsToWait)
    {

        yield return 0;
        yield return new WaitForSeconds(fSecondsToWait);
        while(InTrophyPosting)
        { yield return 0; }
        // Taken right after the wait with no yield in between, so two posts cannot both claim it
        // in the same frame.
        InTrophyPosting = true;
        try
        {
            if (DORRANOPlayer)
            {
                // Pre-increment makes the first post log attempt 1. The counter is shared by all
                // trophy posts and never resets.
                Debug.LogWarning("DORRANO trophies requested for " + sTrophies + " attempt " + ++iTrophyPostingAttempt + " at " + DateTime.Now);
            
                      
                        
                DORRANOUserTrophiesInfo ourDORRANOUserInfo = new DORRANOUserTrophiesInfo();
                ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
                ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
                ourDORRANOUserInfo.trophyCodes = sTrophies;

                string sIn = UnityEngine.JsonUtility.ToJson(ourDORRANOUserInfo);
                string sOut = SurrealDORRANOLogin.SendReady(sIn, out _);

                string sURL = "http://api.rewards.example/rewards/awardTrophy";
                Debug.LogWarning("url was " + sURL + " at " + DateTime.Now);
                Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + DateTime.Now);
                using (UnityWebRequest www = UnityWebRequest.Post(sURL, sOut))
                {
                    yield return www.Send();

                    if (www.isError)
                    {
                        Debug.LogWarning("www error code was " + www.error + " at " + DateTime.Now);
                    }
                    else
                    {

                        while (!www.isDone)
                        {
                            yield return 0;
                        }
                    }

                    if (!www.isError)
                    {
                        Debug.LogWarning("response was " + www.responseCode + " at " + DateTime.Now);
                        Debug.LogWarning(www.downloadHandler.text + " at " + DateTime.Now);
                        DORRANOResponse responseInfo = UnityEngine.JsonUtility.FromJson<DORRANOResponse>(www.downloadHandler.text);

                        // A non-success reply gets no handling, and the trophy is not posted again
                        // here.
                        if (!responseInfo.result.ToLower().Contains("success"))
                        {
                        }
                    }
                }
            }
        }
        finally
        {
            // Released in finally, so a request error or exception does not leave later trophy
            // posts waiting forever.
            InTrophyPosting = false;
        }
    }

}
