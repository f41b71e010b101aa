/*
 * Stores the music, sound-effect and notification switches as a JSON string in PlayerPrefs under
 * "settings", and applies the audio ones to AudioController categories. Loading happens in Awake:
 * stored values are read, or defaults of all on are written when nothing is stored, and then
 * SettingsLoadedEvent fires. Each setter changes the live value and saves only when asked to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;


// Requires: Main
namespace Lanviria
{
  public class Settings : MonoBehaviour
  {
    private static readonly string TAG = typeof(Settings).Name;
    public delegate void SettingsEventHandler<T>(T args_);
    public static event SettingsEventHandler<System.EventArgs> SettingsLoadedEvent;


    /// <summary>
    /// In Unity, AddComponent runs Awake at once, so Awake has already set m_Instance and loaded
    /// from disk before this getter stores the same component again.
    /// </summary>
    public static Settings instance
    {
      get
      {
        if (m_Instance == null) {
          GameObject gob_ = Main.instance.gameObject;
          if (gob_ != null) {
            m_Instance = gob_.AddComponent<Settings>();
          }
          else {
            Helpers.LogError("No 'Main' Gob found");
          }
        }

        return m_Instance;
      }
    }

    public bool isReady
    {
      get
      {
        return m_IsReady;
      }
    }

    public bool isMusicEnabled
    {
      get
      {
        return m_IsMusicEnabled;
      }
    }

    public bool isSfxEnabled
    {
      get
      {
        return m_IsSfxEnabled;
      }
    }

    public bool isNotificationsEnabled
    {
      get
      {
        return m_IsNotificationsEnabled;
      }
    }


    // protect the callback
    protected void SafeSendEvent<T>(SettingsEventHandler<T> event_, T args_)
    {
      if (event_ != null) {
        event_(args_);
      }
    }


    private void Awake()
    {
      // Set before loading, so a SettingsLoadedEvent listener reading instance gets this one.
      m_Instance = this;
      // Loading in Awake means the first access through instance already returns loaded values.
      LoadFromDisk();
    }

    private bool LoadFromDisk()
    {
      m_IsReady = false;

      var retVal_ = false;
      // A missing key yields an empty string, which takes the write-defaults branch below.
      string jsonifiedDict_ = PlayerPrefs.GetString("settings");
      Helpers.Log(TAG + ": LoadFromDisk jsonifiedDict " + jsonifiedDict_);

      // Returns true only when the stored string deserializes into a dictionary. Bad JSON yields
      // null, FromDictionary returns false and current values stay.
      if (!string.IsNullOrEmpty(jsonifiedDict_)) {
        Helpers.Log(TAG + ": LoadFromDisk is about to replace settings with local disk's data");
        IDictionary<string, object> dict_ = Json.Deserialize(jsonifiedDict_) as IDictionary<string, object>;
        retVal_ = FromDictionary(dict_);
      }
      else {
        // Writes the field defaults, all true, so the next launch finds stored data; this path
        // returns false.
        SaveToDisk();
      }

      // Ready before the listeners are raised, so they read the loaded values.
      m_IsReady = true;
      SafeSendEvent(SettingsLoadedEvent, System.EventArgs.Empty);
      return retVal_;
    }

    private void SaveToDisk()
    {
      Dictionary<string, object> dict_ = ToDictionary();
      var jsonifiedDict_ = Json.Serialize(dict_);
      PlayerPrefs.SetString("settings", jsonifiedDict_);
      PlayerPrefs.Save();
    }

    private bool FromDictionary(IDictionary<string, object> dict_)
    {
      var retVal_ = false;
      if (dict_ != null) {
        // Values are the strings written by ToDictionary, "True" or "False". A missing key keeps
        // the current value. Passing false stops each setter from saving mid-load.
        if (dict_.ContainsKey("music_enabled")) {
          SetIsMusicEnabled(System.Convert.ToBoolean((string)dict_["music_enabled"]), false);
        }

        if (dict_.ContainsKey("sfx_enabled")) {
          SetIsSfxEnabled(System.Convert.ToBoolean((string)dict_["sfx_enabled"]), false);
        }

        if (dict_.ContainsKey("notifications_enabled")) {
          SetIsNotificationsEnabled(System.Convert.ToBoolean((string)dict_["notifications_enabled"]), false);
        }

        retVal_ = true;
      }

      return retVal_;
    }

    private Dictionary<string, object> ToDictionary()
    {
      var dict_ = new Dictionary<string, object>();
      // Booleans are stored as text, which is why FromDictionary casts to string before
      // converting.
      dict_["music_enabled"] = m_IsMusicEnabled.ToString();
      dict_["sfx_enabled"] = m_IsSfxEnabled.ToString();
      dict_["notifications_enabled"] = m_IsNotificationsEnabled.ToString();

      return dict_;
    }

    public void SetIsMusicEnabled(bool enabled_, bool save_)
    {
      m_IsMusicEnabled = enabled_;
      // Enabled is full volume. Disabled is a tiny non-zero volume rather than zero.
      AudioController.SetCategoryVolume("Music", m_IsMusicEnabled ? 1.0f : 0.00001f);
      if (save_) {
        SaveToDisk();
      }
    }

    public void SetIsSfxEnabled(bool enabled_, bool save_)
    {
      m_IsSfxEnabled = enabled_;
      var sfxLevel_ = m_IsSfxEnabled ? 1.0f : 0.0f;
      // Every category not named "Music" counts as a sound effect and is set to 1 or 0.
      for (int i_ = 0; i_ < SingletonMonoBehaviour<AudioController>.Instance.AudioCategories.Length; ++i_) {
        if (SingletonMonoBehaviour<AudioController>.Instance.AudioCategories[i_].Name != "Music") {
          SingletonMonoBehaviour<AudioController>.Instance.AudioCategories[i_].Volume = sfxLevel_;
        }
      }

      if (save_) {
        SaveToDisk();
      }
    }

    public void SetIsNotificationsEnabled(bool enabled_, bool save_)
    {
      // Only stored here; nothing in this class acts on it.
      m_IsNotificationsEnabled = enabled_;
      if (save_) {
        SaveToDisk();
      }
    }


    // private data
    private bool m_IsReady;
    private static Settings m_Instance;
    /// <summary>
    /// All three default to on, and these are the values written when no settings were stored.
    /// </summary>
    private bool m_IsMusicEnabled = true;
    private bool m_IsSfxEnabled = true;
    private bool m_IsNotificationsEnabled = true;
  }
}
