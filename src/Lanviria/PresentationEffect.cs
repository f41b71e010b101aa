/*
 * Plays a configured group of animation clips, named sounds and particle systems as one effect,
 * optionally after a delay and from a fractional start point. Once the longest part has run, it
 * calls Finish, which sends a callback message, stops and optionally hides the parts, triggers the
 * next tagged effect and can destroy the object. Awake runs Init to hide parts and stop clips from
 * autoplaying, and OnEnable then triggers automatically unless told not to. Trigger writes delay,
 * pause mode and callback into the serialized fields, so later triggers reuse them. Static
 * TriggerAll, HaltAll and InitAll apply the same calls to matching effects under a GameObject,
 * filtered by a case-insensitive tag.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Lanviria
{
	public class PresentationEffect : MonoBehaviour
	{
		/// <summary>
		/// The gob is activated on Trigger; the two flags hide it in Init and after Finish.
		/// </summary>
		[System.Serializable]
		private class AnimGobPair
		{
			public AnimationClip animationClip;
			public GameObject gob;
			public bool disableGobBeforeTrigger;
			public bool disableGobAfterFinish;
		}
		
		[System.Serializable]
		private class ParticleTimePair
		{
			public ParticleSystem particleSystem;
			/// <summary>
			/// A negative duration leaves the particle out of the effect's length, so only
			/// non-negative values can hold Finish back.
			/// </summary>
			public float duration = -1;
			public bool disableGobBeforeTrigger;
			public bool disableGobAfterFinish;
		}
		
		/// <summary>
		/// Default keeps the stored m_PlayWhilePaused; Yes and No overwrite it for this and later
		/// triggers.
		/// </summary>
		public enum PlayWhilePaused
		{
			Default = 0,
			Yes = 1,
			No = 2
		}
		
		#region Serializable Inspector Fields
		[SerializeField] private string m_EffectTag;
		[SerializeField] private AnimGobPair[] m_Animations;
		[SerializeField] private string[] m_Sounds;
		[SerializeField] private ParticleTimePair[] m_Particles;
		[SerializeField] private float m_Delay;
		[SerializeField] private bool m_RandomizeStartPercent = false;
		/// <summary>
		/// Fraction of each clip and sound to skip at start; Init replaces it with a random value
		/// when m_RandomizeStartPercent is set.
		/// </summary>
		[SerializeField, Range(0, 1)] private float m_StartPercent = 0.0f;
		/// <summary>
		/// When true, waits count real time and animations are stepped by hand, so they keep going
		/// at a time scale of zero.
		/// </summary>
		[SerializeField] private bool m_PlayWhilePaused = false;
		[SerializeField] private bool m_PlayForever = false;
		[SerializeField] private bool m_TriggerAutomatically = true;
		[SerializeField] private bool m_SelfDestruct = false;
		[SerializeField] private GameObject m_CallbackReceiver = null;
		[SerializeField] private string m_CallbackName = null;
		/// <summary>
		/// After Finish, TriggerAll runs on this object with this tag, chaining to another effect
		/// in the same hierarchy.
		/// </summary>
		[SerializeField] private string m_NextEffectTag = null;
		#endregion

		public string effectTag
		{
			get { return m_EffectTag; }
		}

		/// <summary>
		/// Unity calls Awake before the first OnEnable, so Init has hidden parts before an
		/// automatic trigger; each re-enable triggers again.
		/// </summary>
		void OnEnable()
		{
			if (m_TriggerAutomatically)
			{
				Trigger(PlayWhilePaused.Default, m_Delay, m_CallbackReceiver, m_CallbackName);
			}
		}

		void Awake()
		{
			Init();
		}

		/// <summary>
		/// Also reached through InitAll, where it re-rolls a random start percent and hides the
		/// flagged parts again before a later trigger.
		/// </summary>
		public void Init()
		{
			if (m_RandomizeStartPercent)
			{
				m_StartPercent = UnityEngine.Random.Range(0.0f, 1.0f);
			}
			
			for (int i = 0; i < m_Animations.Length; i++)
			{
				if (m_Animations[i].gob != null && m_Animations[i].gob.animation != null)
				{
					// Keeps the Animation component from starting its default clip on activation,
					// so playback begins only from Trigger.
					m_Animations[i].gob.animation.playAutomatically = false;
				}

				// A missing gob is skipped here, as Trigger only warns about it.
				if (m_Animations[i].gob != null && m_Animations[i].disableGobBeforeTrigger)
				{
					m_Animations[i].gob.SetActive(false);
				}
			}
			
			for (int i = 0; i < m_Particles.Length; i++)
			{
				if (m_Particles[i].particleSystem != null && m_Particles[i].disableGobBeforeTrigger)
				{
					m_Particles[i].particleSystem.gameObject.SetActive(false);
				}
			}
		}

		public float Trigger()
		{
			return Trigger(PlayWhilePaused.Default, m_Delay, m_CallbackReceiver, m_CallbackName);
		}

		public float Trigger(float delay_)
		{
			return Trigger(PlayWhilePaused.Default, delay_, m_CallbackReceiver, m_CallbackName);
		}

		public float Trigger(PlayWhilePaused playWhilePaused_)
		{
			return Trigger(playWhilePaused_, m_Delay, m_CallbackReceiver, m_CallbackName);
		}

		public float Trigger(PlayWhilePaused playWhilePaused_, float delay_)
		{
			return Trigger(playWhilePaused_, delay_, m_CallbackReceiver, m_CallbackName);
		}

		public float Trigger(PlayWhilePaused playWhilePaused_, float delay_, GameObject callbackReceiverGob_, string callbackName_)
		{
			// Cancels a pending delay or finish from an earlier trigger, so only the latest run
			// calls Finish.
			StopAllCoroutines();
			
			float animationDuration = -1;
			// This is the return value. It takes the longest of each particle's duration plus
			// delay and each clip's remaining time plus delay, and sounds add nothing. It stays -1
			// if no part counts.
			float effectDuration = -1;
			
			if (m_Animations.Length == 0 && m_Sounds.Length == 0 && m_Particles.Length == 0)
			{
				Helpers.LogError("PresentationEffect Error: no Animations, Sounds or Particles on gob '" + gameObject.name + "'");
				return effectDuration;
			}
			else
			{			
				if (playWhilePaused_ != PlayWhilePaused.Default)
				{
					m_PlayWhilePaused = (playWhilePaused_ == PlayWhilePaused.Yes);
				}

				// Only a positive delay replaces the stored one; the 0 and -1 passed by TriggerAll
				// keep each effect's own delay.
				if (delay_ > 0.0f)
				{
					m_Delay = delay_;
				}
				
				// Overwritten even with null, and kept for later triggers that use the stored
				// callback.
				m_CallbackReceiver = callbackReceiverGob_;
				m_CallbackName = callbackName_;

				for (int i = 0; i < m_Particles.Length; i++)
				{
					if (m_Particles[i].particleSystem != null)
					{
						m_Particles[i].particleSystem.gameObject.SetActive(true);

						// With a delay, particles are left for DelayEffects to start.
						if (m_Delay <= 0)
						{
							m_Particles[i].particleSystem.Play(true);
						}

						// Particle time plus delay, as for animations; a duration of -1 adds nothing.
						if (m_Particles[i].duration >= 0 && effectDuration < m_Particles[i].duration + m_Delay)
						{
							effectDuration = m_Particles[i].duration + m_Delay;
						}
					}
					else
					{
						Helpers.LogWarning(this.name + "'s PresentationEffect has a missing PFX in element " + i);
					}
				}
				
				if (m_Sounds.Length > 0)
				{
					for (int i = 0; i < m_Sounds.Length; i++)
					{
						if (m_Sounds[i] != null)
						{
							// Sounds receive m_Delay through AudioController.Play itself;
							// DelayEffects does not start them.
							PoolableReference<AudioObject> audioObjectRef = new PoolableReference<AudioObject>(AudioController.Play(m_Sounds[i], 1f, m_Delay, 0f));
							if (audioObjectRef.Get() != null && m_StartPercent > 0)
							{
								// Example: a 4 s clip with a start percent of 0.25 begins at 1 s.
								audioObjectRef.Get().audioTime = audioObjectRef.Get().clipLength * m_StartPercent;
							}
						}
						else
						{
							Helpers.LogWarning(this.name + "'s PresentationEffect has a missing Sound in element " + i);
						}
					}
				}
				
				for (int i = 0; i < m_Animations.Length; i++)
				{
					if (m_Animations[i].gob != null)
					{
						m_Animations[i].gob.SetActive(true);

						if (m_Animations[i].gob.animation == null)
						{
							// A missing Animation component or clip is added here, so a gob
							// without one still plays the configured clip.
							m_Animations[i].gob.AddComponent<Animation>().playAutomatically = false;
						}
						if (m_Animations[i].gob.animation[m_Animations[i].animationClip.name] == null)
						{
							m_Animations[i].gob.animation.AddClip(m_Animations[i].animationClip, m_Animations[i].animationClip.name);
						}
						
						AnimationState state = null;
						state = m_Animations[i].gob.animation[m_Animations[i].animationClip.name];
						state.time = m_Animations[i].animationClip.length * m_StartPercent;
						
						if (m_Delay <= 0f)
						{
							StartCoroutine(PlayAnimation(m_Animations[i].gob.animation, m_Animations[i].animationClip.name, m_PlayWhilePaused, m_StartPercent, null));
						}
						else
						{
							// With a delay, the clip is played at speed 0 and sampled, holding the
							// object on its start pose until DelayEffects runs it.
							m_Animations[i].gob.animation.Play(m_Animations[i].animationClip.name);
							state.speed = 0f;
							m_Animations[i].gob.animation.Sample();
						}
						
						// Remaining clip time plus delay; a 2 s clip at 0.25 with a 1 s delay
						// gives 2.5 s.
						animationDuration = m_Animations[i].animationClip.length * (1f - m_StartPercent) + m_Delay;
						if (effectDuration < animationDuration)
						{
							effectDuration = animationDuration;
						}
					}
					else
					{
						Helpers.LogWarning(this.name + "'s PresentationEffect has an Animation missing its Gob in element " + i);
					}
				}
				
				if (m_Delay > 0f)
				{
					StartCoroutine(DelayEffects(m_Delay));
				}
				// A forever effect never schedules Finish and returns -1; Finish then comes only
				// from Halt.
				if (m_PlayForever == false)
				{
					StartCoroutine(WaitUntilEffectsFinish(effectDuration));
				}
				else
				{
					effectDuration = -1f;
				}
			}
			
			return effectDuration;
		}
		
		/// <summary>
		/// Waits for the delay, then starts the particles and clips that Trigger held back, using
		/// the same start percent.
		/// </summary>
		private IEnumerator DelayEffects(float delay_)
		{
			// realtimeSinceStartup ignores Time.timeScale, whereas WaitForSeconds is scaled and
			// stalls while paused.
			if (m_PlayWhilePaused)
			{
				float startTime = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup < startTime + delay_)
				{
					yield return null;
				}
			}
			else
			{
				yield return new WaitForSeconds(delay_);
			}
			
			for (int i = 0; i < m_Particles.Length; i++)
			{
				if (m_Particles[i].particleSystem != null)
				{
					m_Particles[i].particleSystem.Play(true);
				}
			}
			
			for (int i = 0; i < m_Animations.Length; i++)
			{
				if (m_Animations[i].gob != null)
				{
					StartCoroutine(PlayAnimation(m_Animations[i].gob.animation, m_Animations[i].animationClip.name, m_PlayWhilePaused, m_StartPercent, null));
				}
			}
		}

		/// <summary>
		/// For a -1 duration the real-time loop ends at once, so an effect whose parts add no
		/// duration finishes with little or no wait.
		/// </summary>
		private IEnumerator WaitUntilEffectsFinish(float delay_)
		{
			if (m_PlayWhilePaused)
			{
				float start = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup < start + delay_)
				{
					yield return null;
				}
			}
			else
			{
				yield return new WaitForSeconds(delay_);
			}
			
			Finish();
		}

		/// <summary>
		/// In real-time mode, each frame advances normalizedTime by the real frame delta and
		/// samples the pose. Example: a 2 s clip started at 0.5 ends after about 1 s. A looping
		/// clip wraps to 0 and runs until its coroutine is stopped. Every call in this file passes
		/// null for onComplete_.
		/// </summary>
		private IEnumerator PlayAnimation(Animation animation_, string clipName_, bool ignoreTimeScale_, float startPercent_, Action onComplete_)
		{
			AnimationState animState = animation_[clipName_];

			if (ignoreTimeScale_)
			{
				bool isPlaying = true;
                float progressTime = animState.length * startPercent_;
				float timeAtLastFrame = 0f;
				float timeAtCurrentFrame = 0f;
				float deltaTime = 0f;
				
				animation_.Play(clipName_);
				timeAtLastFrame = Time.realtimeSinceStartup;
				
				while (isPlaying)
				{
					timeAtCurrentFrame = Time.realtimeSinceStartup;
					deltaTime = timeAtCurrentFrame - timeAtLastFrame;
					timeAtLastFrame = timeAtCurrentFrame;
					
					progressTime += deltaTime;
					animState.normalizedTime = progressTime / animState.length;
					animation_.Sample();
					
					if (progressTime >= animState.length)
					{
						if (animState.wrapMode != WrapMode.Loop)
						{
							isPlaying = false;
						}
						else
						{
							progressTime = 0f;
						}
					}

					yield return new WaitForEndOfFrame();
				}

				yield return null;
				
				if (onComplete_ != null)
				{
					onComplete_();
				}
			}
			else
			{
				// Restores the speed zeroed during a delay and lets the Animation play on scaled
				// time.
				animState.speed = 1f;
				animation_.Play(clipName_);
			}
		}

		/// <summary>
		/// Sends the callback with this GameObject as its argument before stopping anything; a
		/// receiver without that method is ignored.
		/// </summary>
		private void Finish()
		{
			if (m_CallbackReceiver != null && !string.IsNullOrEmpty(m_CallbackName))
			{
				m_CallbackReceiver.SendMessage(m_CallbackName, gameObject, SendMessageOptions.DontRequireReceiver);
			}

			for (int i = 0; i < m_Particles.Length; i++)
			{
				if (m_Particles[i].particleSystem != null)
				{
					m_Particles[i].particleSystem.Stop(true);

					if (m_Particles[i].disableGobAfterFinish)
					{
						m_Particles[i].particleSystem.gameObject.SetActive(false);
					}
				}
			}

			for (int i = 0; i < m_Animations.Length; i++)
			{
				if (m_Animations[i].gob != null && m_Animations[i].gob.animation != null)
				{
					m_Animations[i].gob.animation.Stop();
					if (m_Animations[i].disableGobAfterFinish)
					{
						m_Animations[i].gob.SetActive(false);
					}
				}
			}

			if (!string.IsNullOrEmpty(m_NextEffectTag))
			{
				// Runs before any self-destruct, so the chained effects are triggered before
				// Destroy is requested.
				TriggerAll(gameObject, m_NextEffectTag);
			}

			if (m_SelfDestruct)
			{
				Destroy(gameObject);
			}
		}
		
		/// <summary>
		/// Unlike a natural end, Finish runs right away, so the callback, chaining and
		/// self-destruct still happen.
		/// </summary>
		public void Halt()
		{
			StopAllCoroutines();
			Finish();
		}

		public static float TriggerAll(GameObject gob_)
		{
			return TriggerAllInternal(gob_, null, PlayWhilePaused.Default, 0);
		}

		public static float TriggerAll(GameObject gob_, float delay_)
		{
			return TriggerAllInternal(gob_, null, PlayWhilePaused.Default, delay_);
		}

		public static float TriggerAll(GameObject gob_, string effectTag_)
		{
			return TriggerAllInternal(gob_, effectTag_, PlayWhilePaused.Default, 0);
		}

		public static float TriggerAll(GameObject gob_, string effectTag_, float delay_)
		{
			return TriggerAllInternal(gob_, effectTag_, PlayWhilePaused.Default, delay_);
		}

		public static float TriggerAll(GameObject gob_, PlayWhilePaused playWhilePaused_, float delay_)
		{
			return TriggerAllInternal(gob_, null, playWhilePaused_, delay_);
		}

		public static float TriggerAll(GameObject gob_, string effectTag_, PlayWhilePaused playWhilePaused_)
		{
			return TriggerAllInternal(gob_, effectTag_, playWhilePaused_, -1);
		}
		
		public static float TriggerAll(GameObject gob_, string effectTag_, PresentationEffect.PlayWhilePaused playWhilePaused_, float delay_)
		{
			return TriggerAllInternal(gob_, effectTag_, playWhilePaused_, delay_);
		}
		
		/// <summary>
		/// GetComponentsInChildren with true includes gob_ itself and inactive children. An empty
		/// or null tag matches every effect; otherwise tags are compared after ToLower, and
		/// untagged effects never match. Returns the longest duration but never less than 0, so a
		/// -1 from forever or empty effects is ignored, and a null gob also gives 0.
		/// </summary>
		private static float TriggerAllInternal(GameObject gob_, string effectTag_, PlayWhilePaused playWhilePaused_, float delay_)
		{
			if (gob_ == null)
			{
				Helpers.LogError("No Gob given");
				return 0;
			}
			
			PresentationEffect[] effectsArray = gob_.GetComponentsInChildren<PresentationEffect>(true);
			
			float effectDuration = 0.0f;
			float maxEffectDuration = 0.0f;
			var trimmedLowercaseEffectTag = String.IsNullOrEmpty(effectTag_) ? null : effectTag_.ToLower();
			
			string curLowercaseEffectTag = null;
			
			for (int i = 0; i < effectsArray.Length; i++)
			{
				curLowercaseEffectTag = String.IsNullOrEmpty(effectsArray[i].effectTag) ? null : effectsArray[i].effectTag.ToLower();
				if (trimmedLowercaseEffectTag == null || curLowercaseEffectTag == trimmedLowercaseEffectTag)
				{
					effectDuration = effectsArray[i].Trigger(playWhilePaused_, delay_);
					if (effectDuration > maxEffectDuration)
					{
						maxEffectDuration = effectDuration;
					}
				}
			}
			
			return maxEffectDuration;
		}
		
		public static void HaltAll(GameObject gob_)
		{
			HaltAll(gob_, null);
		}
		
		/// <summary>
		/// Matches effects with the same tag rule as TriggerAllInternal, and each Halt still fires
		/// its callback and chaining.
		/// </summary>
		public static void HaltAll(GameObject gob_, string effectTag_)
		{
			if (gob_ == null)
			{
				Helpers.LogError("No Gob given");
				return;
			}
			
			PresentationEffect[] effectsArray = gob_.GetComponentsInChildren<PresentationEffect>(true);
			
			var trimmedLowercaseEffectTag = String.IsNullOrEmpty(effectTag_) ? null : effectTag_.ToLower();
			
			string curLowercaseEffectTag = null;
			
			for (int i = 0; i < effectsArray.Length; i++)
			{
				curLowercaseEffectTag = String.IsNullOrEmpty(effectsArray[i].effectTag) ? null : effectsArray[i].effectTag.ToLower();
				if (trimmedLowercaseEffectTag == null || curLowercaseEffectTag == trimmedLowercaseEffectTag)
				{
					effectsArray[i].Halt();
				}
			}
		}
		
		public static void InitAll(GameObject gob_)
		{
			InitAll(gob_, null);
		}

		/// <summary>
		/// Uses the same tag rule; running Init again re-rolls random start percents and hides
		/// flagged parts.
		/// </summary>
		public static void InitAll(GameObject gob_, string effectTag_)
		{
			if (gob_ == null)
			{
				Helpers.LogError("No Gob given");
				return;
			}
			
			PresentationEffect[] effectsArray = gob_.GetComponentsInChildren<PresentationEffect>(true);
			
			var trimmedLowercaseEffectTag = String.IsNullOrEmpty(effectTag_) ? null : effectTag_.ToLower();
			
			foreach (PresentationEffect effect in effectsArray)
			{
				var curLowercaseEffectTag = String.IsNullOrEmpty(effect.effectTag) ? null : effect.effectTag.ToLower();
				if (trimmedLowercaseEffectTag == null || curLowercaseEffectTag == trimmedLowercaseEffectTag)
				{
					effect.Init();
				}
			}
		}
	}
}
