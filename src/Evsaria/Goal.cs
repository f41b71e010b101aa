/*
 * Base for level goals: while enabled, each goal forwards the game reset event to its own
 * GameReset. Start registers it with the game only if it is enabled. Meet sends "Toggle" when a
 * ToggleSwitch is on the same object.
 */
using UnityEngine;
using System;

namespace Evsaria
{
	public abstract class Goal : MonoBehaviour
	{
		protected void SafeSendEvent<T>(GoalEventHandler<T> event_, T args_) {
			if (event_ != null)
				event_(args_);
		}

		protected virtual void OnEnable()
		{
			Game.ResetEvent += HandleGameResetEvent;
		}

		protected virtual void OnDisable()
		{
			Game.ResetEvent -= HandleGameResetEvent;
		}

		protected virtual void HandleGameResetEvent( EventArgs args_ )
		{
			GameReset();
		}

		protected virtual void Start()
		{
			if (enabled)
				Game.instance.RegisterGoal(this);
		}

		protected virtual void Meet()
		{
			ToggleSwitch toggle = GetComponent<ToggleSwitch>();
			if( toggle != null )
				toggle.gameObject.SendMessage("Toggle", this, SendMessageOptions.DontRequireReceiver );


		}

		public delegate void GoalEventHandler<T>( T args_ );


		public abstract void Init();
		protected abstract void GameReset();
	}
}
