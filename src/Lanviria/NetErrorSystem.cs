using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lanviria
{
	/// <summary>
	/// Queue of failed server requests. Every error added while the message is up joins the queue
	/// behind one GenericGuiErrorMessage; its button retries them all, each with its own data.
	/// </summary>
	public class NetErrorSystem : MonoBehaviour
	{
		#region Members

		static readonly string TAG = typeof(NetErrorSystem).Name;

		static NetErrorSystem m_Instance;

		class NetError
		{
			public Action<object> retry;
			public object data;
		}

		List<NetError> m_Errors = new List<NetError>();
		GenericGuiErrorMessage m_GenericGuiErrorMessage;

		#endregion

		#region Properties

		/// <summary>
		/// Lives on Main's game object, added the first time it is asked for.
		/// </summary>
		public static NetErrorSystem instance
		{
			get
			{
				if (m_Instance == null)
				{
					GameObject main = Main.instance.gameObject;
					if (main != null)
					{
						m_Instance = main.AddComponent<NetErrorSystem>();
					}
					else
					{
						Helpers.LogError("No 'Main' Gob found");
					}
				}

				return m_Instance;
			}
		}

		#endregion

		#region Methods

		public void AddError(Action<object> retry_, object data_, string detail_ = null)
		{
			Helpers.LogWarning(TAG + ": AddError - " + (detail_ ?? "network error") + ", " + (m_Errors.Count + 1) + " queued");

			NetError netError = new NetError();
			netError.retry = retry_;
			netError.data = data_;
			m_Errors.Add(netError);

			// One message for the whole queue; a destroyed message reads as null and is replaced.
			string message = "Couldn't reach the server.  Please check your connection and try again.";
			if (detail_ != null)
			{
				message += "\n(" + detail_ + ")";
			}

			if (m_GenericGuiErrorMessage == null)
			{
				m_GenericGuiErrorMessage = GenericGuiErrorMessage.Create();
				m_GenericGuiErrorMessage.Trigger(message, HandleRetryButtonClick, null, GenericGuiErrorMessage.Style.RetryButton);
			}
			else
			{
				m_GenericGuiErrorMessage.ChangeMessage(message);
			}
		}

		/// <summary>
		/// The queue is emptied before the retries run, so a retry that fails again queues itself
		/// behind a fresh message.
		/// </summary>
		void HandleRetryButtonClick(object data_)
		{
			m_GenericGuiErrorMessage = null;

			List<NetError> errors = new List<NetError>(m_Errors);
			m_Errors.Clear();

			Helpers.Log(TAG + ": retrying " + errors.Count + " request(s)");
			for (int i = 0; i < errors.Count; i++)
			{
				errors[i].retry(errors[i].data);
			}
		}

		#endregion
	}
}
