using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Lanviria
{
	/// <summary>
	/// Shared helpers: logging, string and number conversions, input checks, and switching
	/// colliders, rendering and layers on a whole hierarchy.
	/// </summary>
	public static class Helpers
	{
		//
		// Constants
		//

		/// <summary>
		/// Prefix of the error messages shown when a request could not be started on the device.
		/// </summary>
		public const string LOCAL_ERROR_MSG = "Local Error: ";

		/// <summary>
		/// Marks a position as unset (no touch, no tracked position).
		/// </summary>
		public static readonly Vector3 INVALID_VECTOR3 = new Vector3(float.MinValue, float.MinValue, float.MinValue);

		private const int MIN_USERNAME_LENGTH = 3;
		private const int MAX_USERNAME_LENGTH = 20;
		private const int MIN_PASSWORD_LENGTH = 6;

		//
		// Logging
		//

		public static void Log(string message_)
		{
			Debug.Log(message_);
		}

		public static void LogWarning(string message_)
		{
			Debug.LogWarning(message_);
		}

		public static void LogError(string message_)
		{
			Debug.LogError(message_);
		}

		//
		// Strings and numbers
		//

		/// <summary>
		/// Each UTF-8 byte as two lower-case hex digits, so "ab" gives "6162".
		/// </summary>
		public static string StringToHex(string s_)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s_))
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads the number at the end of a name: "Level007" gives 7. Returns false, leaving
		/// value_ unchanged, when the name does not end in a digit.
		/// </summary>
		public static bool ExtractIntFromString(string s_, ref int value_)
		{
			if (string.IsNullOrEmpty(s_))
			{
				return false;
			}
			Match match = Regex.Match(s_, @"\d+$");
			int parsed;
			if (match.Success && int.TryParse(match.Value, out parsed))
			{
				value_ = parsed;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Drops the number at the end of a name: "Level007" becomes "Level".
		/// </summary>
		public static void RemoveTrailingIntFromString(ref string s_)
		{
			if (!string.IsNullOrEmpty(s_))
			{
				s_ = Regex.Replace(s_, @"\d+$", string.Empty);
			}
		}

		/// <summary>
		/// Puts value_ out of max_ into one of numBuckets_ buckets and returns the bucket's lower
		/// bound in percent: 4500 of 9000 in 10 buckets gives 50; the whole gives 100.
		/// </summary>
		public static int BucketizeInt(int value_, int max_, int numBuckets_)
		{
			if (max_ <= 0 || numBuckets_ <= 0)
			{
				return 0;
			}
			float fraction = Mathf.Clamp01((float)value_ / (float)max_);
			int bucket = Mathf.Min((int)(fraction * numBuckets_), numBuckets_);
			return (bucket * 100) / numBuckets_;
		}

		/// <summary>
		/// Adds amount_ to the number under key_, creating the dictionary and the key as needed.
		/// With removeIfZero_ a key whose sum comes to 0 is dropped (a delta that cancels out);
		/// without it the 0 is kept (a quantity owned).
		/// </summary>
		public static void AdjustNumberInDict(long amount_, string key_, ref Dictionary<string, object> dict_, bool removeIfZero_ = true)
		{
			if (dict_ == null)
			{
				dict_ = new Dictionary<string, object>();
			}
			object current;
			long sum = amount_;
			if (dict_.TryGetValue(key_, out current) && current != null)
			{
				sum += Convert.ToInt64(current);
			}
			if (removeIfZero_ && sum == 0)
			{
				dict_.Remove(key_);
			}
			else
			{
				dict_[key_] = sum;
			}
		}

		/// <summary>
		/// Each value as its text; null stays null.
		/// </summary>
		public static Dictionary<string, string> ConvertDictionaryTypeToStringString(Dictionary<string, object> dict_)
		{
			Dictionary<string, string> result = new Dictionary<string, string>(dict_.Count);
			foreach (KeyValuePair<string, object> kvp in dict_)
			{
				result[kvp.Key] = (kvp.Value != null) ? kvp.Value.ToString() : null;
			}
			return result;
		}

		//
		// Input checks (reason_ says what is wrong, empty when valid)
		//

		public static bool CheckValidEmailFormat(string email_, out string reason_)
		{
			if (string.IsNullOrEmpty(email_) || !Regex.IsMatch(email_, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
			{
				reason_ = "Please enter a valid email address";
				return false;
			}
			reason_ = string.Empty;
			return true;
		}

		public static bool CheckValidUsernameFormat(string username_, out string reason_)
		{
			if (string.IsNullOrEmpty(username_) || username_.Length < MIN_USERNAME_LENGTH || username_.Length > MAX_USERNAME_LENGTH)
			{
				reason_ = "Username must be " + MIN_USERNAME_LENGTH + " to " + MAX_USERNAME_LENGTH + " characters";
				return false;
			}
			if (!Regex.IsMatch(username_, @"^[A-Za-z0-9_]+$"))
			{
				reason_ = "Username may only contain letters, numbers and _";
				return false;
			}
			reason_ = string.Empty;
			return true;
		}

		public static bool CheckValidPasswordFormat(string password_, out string reason_)
		{
			if (string.IsNullOrEmpty(password_) || password_.Length < MIN_PASSWORD_LENGTH)
			{
				reason_ = "Password must be at least " + MIN_PASSWORD_LENGTH + " characters";
				return false;
			}
			if (password_.Contains(" "))
			{
				reason_ = "Password may not contain spaces";
				return false;
			}
			reason_ = string.Empty;
			return true;
		}

		//
		// Transforms and positions
		//

		/// <summary>
		/// Moves child_ under parent_, keeping its local position, rotation and scale.
		/// </summary>
		public static void Reparent(this Transform child_, Transform parent_)
		{
			Vector3 localPosition = child_.localPosition;
			Quaternion localRotation = child_.localRotation;
			Vector3 localScale = child_.localScale;
			child_.parent = parent_;
			child_.localPosition = localPosition;
			child_.localRotation = localRotation;
			child_.localScale = localScale;
		}

		/// <summary>
		/// The nearest Rigidbody2D above transform_ (its own is not looked at), or null.
		/// </summary>
		public static Rigidbody2D GetAncestorRigidbody2D(Transform transform_)
		{
			for (Transform t = transform_.parent; t != null; t = t.parent)
			{
				Rigidbody2D body = t.GetComponent<Rigidbody2D>();
				if (body != null)
				{
					return body;
				}
			}
			return null;
		}

		/// <summary>
		/// Where the main camera's ray through screenPos_ meets the plane through the origin
		/// with normal planeNormal_.
		/// </summary>
		public static Vector3 GetPlaneTouchPosition(Vector3 screenPos_, Vector3 planeNormal_)
		{
			Camera camera = Camera.main;
			Vector3 near = camera.ScreenToWorldPoint(new Vector3(screenPos_.x, screenPos_.y, 1f));
			Vector3 far = camera.ScreenToWorldPoint(new Vector3(screenPos_.x, screenPos_.y, 2f));
			Vector3 direction = far - near;
			float denominator = Vector3.Dot(planeNormal_, direction);
			if (Mathf.Abs(denominator) < 1e-6f)
			{
				return near;
			}
			float distance = -Vector3.Dot(planeNormal_, near) / denominator;
			return near + direction * distance;
		}

		/// <summary>
		/// The NGUI world position over a point of the game world: through the main camera to
		/// the screen, then back through the NGUI camera, at z 0.
		/// </summary>
		public static Vector3 WorldToNguiScreenPoint(Vector3 worldPos_)
		{
			Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos_);
			Vector3 screenPos = new Vector3(viewportPos.x * Screen.width, viewportPos.y * Screen.height, 0f);
			Camera nguiCamera = UICamera.mainCamera;
			Vector3 nguiPos = (nguiCamera != null) ? nguiCamera.ScreenToWorldPoint(screenPos) : screenPos;
			nguiPos.z = 0f;
			return nguiPos;
		}

		//
		// Hierarchy switches (the object and all its children)
		//

		public static void EnableColliders2D(GameObject gob_, bool enable_)
		{
			foreach (Collider2D collider in gob_.GetComponentsInChildren<Collider2D>(true))
			{
				collider.enabled = enable_;
			}
		}

		/// <summary>
		/// Switches contacts: the game's physics is 2D only, so these are its 2D colliders.
		/// </summary>
		public static void EnableCollisions(GameObject gob_, bool enable_)
		{
			EnableColliders2D(gob_, enable_);
		}

		public static void EnableRendering(GameObject gob_, bool enable_)
		{
			foreach (Renderer renderer in gob_.GetComponentsInChildren<Renderer>(true))
			{
				renderer.enabled = enable_;
			}
		}

		public static void SetLayerRecursively(Transform transform_, int layer_)
		{
			foreach (Transform t in transform_.GetComponentsInChildren<Transform>(true))
			{
				t.gameObject.layer = layer_;
			}
		}
	}
}
