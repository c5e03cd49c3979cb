/*
 * Static helpers shared across the game: frame-capped easing of numbers, vectors, rotations and
 * colours toward a target, number and duration formatting driven by the player's language and
 * localized templates, scene and hierarchy searches, random token and device id generation, an
 * in-place list shuffle, and a stored last-error code. Each easing method moves a share of the
 * remaining gap per call, so it converges only when called every frame or physics step. The
 * formatting and error methods read PlayerProfile.gameData, so the profile must be loaded before
 * they run. The shuffle generator and the last error code are the only state kept between calls.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.SceneManagement;

public static class g_Misc
{
    /// <summary>
    /// One generator shared by every Shuffle call, created once when the class is first used.
    /// </summary>
    private static Troschuetz.Random.StandardGenerator m_shuffleList = new Troschuetz.Random.StandardGenerator();
    /// <summary>
    /// Read by GetLastErrorMsg; while it is empty, that method adds no suffix.
    /// </summary>
    private static string m_lastErrorCode = string.Empty;

    /// <summary>
    /// Moves cur part of the way to tgt: the frame time is capped at 1/30 s, multiplied by speed,
    /// and the result is capped at 1. With dt 0.016 and speed 10, 16% of the gap closes; with dt
    /// 0.1 the cap gives 0.033 * 10 = 33%. Once the gap is under minPoints the value snaps to tgt,
    /// so the approach ends after a finite number of calls instead of creeping toward the target
    /// forever.
    /// </summary>
    public static float InterpolPoints(float cur, float tgt, float speed, float dt, float minPoints = 1.0f)
    {
        cur += (tgt - cur) * Mathf.Min(1.0f, Mathf.Min(dt, 1.0f / 30.0f) * speed);

        if(Mathf.Abs(tgt - cur) < minPoints)
        {
            cur = tgt;
        }

        return cur;
    }

    /// <summary>
    /// Same easing for double scores so large totals keep their precision; the step share itself is
    /// still computed in float.
    /// </summary>
    public static double InterpolPoints(double cur, double tgt, float speed, float dt, float minPoints)
    {
        cur += (tgt - cur) * Mathf.Min(1.0f, Mathf.Min(dt, 1.0f / 30.0f) * speed);

        if (Math.Abs(tgt - cur) < minPoints)
        {
            cur = tgt;
        }

        return cur;
    }

    /// <summary>
    /// Same rule as InterpolPoints for continuous values; with speed 30 and a frame of 1/30 s or
    /// longer, the whole gap closes in one call.
    /// </summary>
    public static float InterpolReal(float cur, float tgt, float speed, float dt, float minValue)
    {
        cur += (tgt - cur) * Mathf.Min(1.0f, Mathf.Min(dt, 1.0f / 30.0f) * speed);

        if (Mathf.Abs(tgt - cur) < minValue)
        {
            cur = tgt;
        }

        return cur;
    }

    public static float InterpolReal(float cur, float tgt, float speed, float dt)
    {
        return InterpolReal(cur, tgt, speed, dt,  0.01f);
    }

    /// <summary>
    /// Uses the frame delta, so it belongs in Update; InterpolRealWithFixedTime uses the physics
    /// step and belongs in FixedUpdate.
    /// </summary>
    public static float InterpolRealWithTime(float cur, float tgt, float speed)
    {          
        return InterpolReal(cur, tgt, speed, Time.deltaTime, 0.01f);
    }

    public static float InterpolRealWithFixedTime(float cur, float tgt, float speed)
    {
        return InterpolReal(cur, tgt, speed, Time.fixedDeltaTime, 0.01f);
    }
    

    /// <summary>
    /// dist is measured before the snap, so the call that snaps reports the small remaining gap
    /// rather than 0.
    /// </summary>
    public static Vector3 InterpolVector3(Vector3 cur, Vector3 tgt, float speed, float dt, out float dist)
    { 
        cur += (tgt - cur) * Mathf.Min(1.0f, Mathf.Min(dt, 1.0f / 30.0f) * speed);
       
        dist = Vector3.Distance(tgt, cur);

        if (dist < 0.01f)
        {
            cur = tgt;
        }

        return cur;
    }

    /// <summary>
    /// Variant with a caller-chosen snap distance and no reported gap.
    /// </summary>
    public static Vector3 InterpolVector3(Vector3 cur, Vector3 tgt, float speed, float dt,  float minDist)
    {
        cur += (tgt - cur) * Mathf.Min(1.0f, Mathf.Min(dt, 1.0f / 30.0f) * speed);

        float dist = Vector3.Distance(tgt, cur);

        if (dist < minDist)
        {
            cur = tgt;
        }

        return cur;
    }

    public static Vector3 InterpolVector3WithTime(Vector3 cur, Vector3 tgt, float speed, out float dist)
    {
        cur += (tgt - cur) * Mathf.Min(1.0f, Mathf.Min(Time.deltaTime, 1.0f / 30.0f) * speed);
       
        dist = Vector3.Distance(tgt, cur);

        if (dist < 0.01f)
        {
            cur = tgt;
        }

        return cur;
    }

    /// <summary>
    /// Lerp with the same capped share but no snap, so the rotation reaches tgt exactly only when
    /// the share reaches 1.
    /// </summary>
    public static Quaternion InterpolQuaternionWithTime(Quaternion cur, Quaternion tgt, float speed)
    {        
        return Quaternion.Lerp(cur, tgt, Mathf.Clamp(Mathf.Min(Time.deltaTime, 1.0f / 30.0f) * speed, 0.0f, 1.0f));
    }

    public static Vector3 InterpolVector3WithFixedTime(Vector3 cur, Vector3 tgt, float speed, out float dist)
    {
        cur += (tgt - cur) * Mathf.Min(1.0f, Mathf.Min(Time.fixedDeltaTime, 1.0f / 30.0f) * speed);
       
        dist = Vector3.Distance(tgt, cur);

        if (dist < 0.01f)
        {
            cur = tgt;
        }

        return cur;
    }

    /// <summary>
    /// Eases all four channels, alpha included, and has no snap.
    /// </summary>
    public static Color InterpolColorWithTime(Color cur, Color tgt, float speed)
    {
        cur += (tgt - cur) * Mathf.Min(1.0f, Mathf.Min(Time.deltaTime, 1.0f / 30.0f) * speed);
        return cur;
    }

    /// <summary>
    /// Groups thousands with the format string, then replaces commas with the separator for the
    /// player's language: 1234567 becomes "1,234,567", or "1.234.567" for a language whose
    /// separator is a dot.
    /// </summary>
    public static string PointsToString(int p)
    {
        string format = p.ToString("#,##0");

        if (g_Globals.m_languageNumberSep[PlayerProfile.gameData.config.GetLanguageIndex()] != ',')
        {
            format = format.Replace(',', g_Globals.m_languageNumberSep[PlayerProfile.gameData.config.GetLanguageIndex()]);
        }

        return format;
    }

    public static int GetTimestampNow()
    {
        return GetTimestamp(DateTime.Now);
    }

    /// <summary>
    /// Whole seconds between a fixed origin and date; any date before the origin gives 0.
    /// </summary>
    public static int GetTimestamp(DateTime date)
    {
        DateTime origin = new DateTime(2015, 1, 1, 0, 0, 0, 0);

        return Mathf.Max((int)(date - origin).TotalSeconds, 0);
    }
   
    /// <summary>
    /// Returns the first component of type T found on a root object of the active scene, in the
    /// order the scene lists its roots. Children are not searched, and null means no root carries
    /// one.
    /// </summary>
    public static T FindComponentInRoot<T>() where T : class
    {
        GameObject[] objs = SceneManager.GetActiveScene().GetRootGameObjects();

        foreach (GameObject obj in objs)
        {
            T comp = obj.GetComponent<T>();

            if (comp != null)
            {
                return comp;
            }
        }

        return null;
    }

    /// <summary>
    /// Depth-first name lookup: curr itself is checked first, then the first match among all
    /// descendants (inactive ones included) in the order GetComponentsInChildren lists them, and
    /// after that the recursive search under each descendant. GetComponentsInChildren also returns
    /// curr, which is why both loops skip it. Returns null when no transform in the hierarchy has
    /// the name.
    /// </summary>
    public static Transform FindTransform(string name, Transform curr)
    {
        if (curr.name == name)
        {
            return curr;
        }

        Transform[] childs = curr.GetComponentsInChildren<Transform>(true);

        foreach (Transform t in childs)
        {
            if (t != curr && t.name == name)
            {
                return t;
            }
        }

        foreach (Transform t in childs)
        {
            if (t != curr)
            {
                Transform childReturn = FindTransform(name, t);

                if(childReturn != null)
                {
                    return childReturn;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Extension method that sets the layer on this object and, by recursing through each direct
    /// child, on every descendant, active or not.
    /// </summary>
    public static void SetLayer(this Transform trans, int layer)
    {
        trans.gameObject.layer = layer;

        foreach (Transform child in trans)
        {
            SetLayer(child, layer);
        }
    }

    /// <summary>
    /// Builds a token of length characters from the 62 letters and digits. For each character it
    /// draws four bytes from the system cryptographic generator and takes them modulo the alphabet
    /// size. A length of 0 or less returns an empty string.
    /// </summary>
    public static string CreateToken(int length = 32)
    {
        string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        int charAmount = chars.Length;
        
        string finalString = string.Empty;
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            byte[] buffer = new byte[4];
            for (int i = 0; i < length; i++)
            {
                rng.GetBytes(buffer);
                finalString += chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)charAmount)];
            }
        }

        return finalString;
    }
    
    /// <summary>
    /// In-place Fisher-Yates shuffle: walking n down from the last index, it swaps position n with
    /// a random index k below n + 1, so every element is placed once. A list with zero or one
    /// element is left unchanged.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        
        while (n > 1)
        {
            n--;
            int k = m_shuffleList.Next(n + 1);
            
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
       
    public static void HapticFeedback(HapticFeedbackType type)
    {
        if (PlayerProfile.gameData.config.IsHapticOn())
        {
            switch (type)
            {
                case HapticFeedbackType.Tiny: break;
                case HapticFeedbackType.Light: break;
                case HapticFeedbackType.Medium: break;
                case HapticFeedbackType.Strong: break;
            }
        }
    }

    /// <summary>
    /// Returns the id stored under the key mdid. On the first call it creates the id from 32 random
    /// lowercase hex digits and saves it at once, so later calls and later sessions read the same
    /// value. Range with int arguments excludes the upper bound, so each index is 0..15.
    /// </summary>
    public static string MyGetDeviceUniqueIdentifier()
    {
        string uniqueId = string.Empty;

        if(PlayerPrefs.HasKey("mdid"))
        {
            uniqueId = PlayerPrefs.GetString("mdid", uniqueId);
        }
        else
        {
            string chars = "0123456789abcdef";

            for (int i = 0; i < 32; i++)
            {
                uniqueId += chars[(int)UnityEngine.Random.Range(0, chars.Length)];
            }

            PlayerPrefs.SetString("mdid", uniqueId);
            PlayerPrefs.Save();
        }

        Console.Log("mUId: " + uniqueId);

        return uniqueId;
    }

    public static void SetLastErrorMsg(string errCode)
    {
        m_lastErrorCode = errCode;
    }

    /// <summary>
    /// Builds a suffix holding the last error code and the logged-in player id, to be appended to a
    /// message; it is empty when no code is set. The code stays in place until SetLastErrorMsg
    /// replaces it.
    /// </summary>
    public static string GetLastErrorMsg()
    {
        return m_lastErrorCode.Length > 0 ? "\n\n(E:" + m_lastErrorCode + "/P:" + PlayerProfile.gameData.login.id + "/V:1.0)" : string.Empty;
    }

    /// <summary>
    /// Gives a rough duration in its largest unit only, truncated: months count as 30 days and
    /// years as 12 such months, so 45 days gives "1 month" and 400 days gives "1 year" (400 / 30 =
    /// 13 months). A negative span has no positive part and yields "less than a minute".
    /// </summary>
    public static string GetTimeElapsedString(TimeSpan ts)
    {
        if (ts.Days > 0)
        {
            int splitYearMonth = ts.Days / 30;

            if (splitYearMonth >= 1)
            {
                int splitMonthYear = splitYearMonth / 12;

                if (splitMonthYear >= 1)
                {
                    return splitMonthYear + " year" + (splitMonthYear > 1 ? "s" : string.Empty);
                }
                else
                {
                    return splitYearMonth + " month" + (splitYearMonth > 1 ? "s" : string.Empty);
                }
            }
            else
            {
                return ts.Days + " day" + (ts.Days > 1 ? "s" : string.Empty);
            }
        }
        else if (ts.Hours > 0)
        {
            return ts.Hours + " hour" + (ts.Hours > 1 ? "s" : string.Empty);
        }
        else if (ts.Minutes > 0)
        {
            return ts.Minutes + " minute" + (ts.Minutes > 1 ? "s" : string.Empty);
        }
        else
        {
            return "less than a minute";
        }
    }

    /// <summary>
    /// Chooses the localized template by size and fills it from the TimeSpan parts: 90061 seconds
    /// is at least a day and passes 1 day, 1 hour, 1 minute; 3700 seconds passes 1 hour, 1 minute;
    /// below 60 seconds only the seconds are passed.
    /// </summary>
    public static string GetRemainingTimeString(int remainingSeconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(remainingSeconds);

        if (remainingSeconds >= 24 * 3600)
        {
            return string.Format(Localization.Get("Timer_DaysShort", true), t.Days, t.Hours, t.Minutes);
        }
        else if (remainingSeconds >= 3600)
        {
            return string.Format(Localization.Get("Timer_HoursShort", true), t.Hours, t.Minutes);
        }
        else if (remainingSeconds >= 60)
        {
            return string.Format(Localization.Get("Timer_Minutes", true), t.Minutes, t.Seconds);
        }
        else
        {
            return string.Format(Localization.Get("Timer_Seconds", true), Mathf.Floor(t.Seconds));
        }
    }

    /// <summary>
    /// Approximates x as a fraction returned as (numerator, denominator). The whole part is split
    /// off first, and a remainder within error of 0 or 1 rounds to the integer. Otherwise the
    /// remainder is bracketed between 0/1 and 1/1, and the bracket is narrowed by mediants until
    /// one lies within error of it. For 2.333 with error 0.01, the mediant 1/2 is too large, so it
    /// becomes the upper bound; the next mediant, 1/3, fits, giving (2 * 3 + 1, 3) = (7, 3).
    /// </summary>
    public static Vector2 Fraction(float x, float error = 0.01f, float denominator = 0.0f)
    {
        int whole = (int)Mathf.Floor(x);

        x -= whole;

        if (x < error)
        {
            // A supplied denominator replaces 1, so 3.004 with denominator 4 returns (12, 4).
            if (denominator > 0)
            {
                return new Vector2(denominator * whole, denominator);
            }

            return new Vector2(whole, 1);
        }
        else if (1 - error < x)
        {
            if (denominator > 0)
            {
                return new Vector2(denominator * (whole + 1), denominator);
            }

            return new Vector2(whole + 1, 1);
        }

        int lower_numerator   = 0;
        int lower_denominator = 1;
        int upper_numerator   = 1;
        int upper_denominator = 1;
       
        while (true)
        {
            int middle_numerator   = lower_numerator   + upper_numerator;
            int middle_denominator = lower_denominator + upper_denominator;
            
            if (middle_denominator * (x + error) < middle_numerator)
            {
                upper_numerator   = middle_numerator;
                upper_denominator = middle_denominator;
            }
            else if (middle_numerator < (x - error) * middle_denominator)
            {
                lower_numerator   = middle_numerator;
                lower_denominator = middle_denominator;
            }
            else
            {
                if (denominator > 0)
                {
                    float factorModif = denominator / middle_denominator;
                    return new Vector2(factorModif * (whole * middle_denominator + middle_numerator), denominator);
                }

                return new Vector2(whole * middle_denominator + middle_numerator, middle_denominator);
            }
        }
    }
}
