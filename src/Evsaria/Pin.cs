/*
 * Base class for pins. Each pin owns a PinSpec child, loaded from Resources under a prefab name
 * the subclass picks, which supplies score, visuals and bomb radius, plus an optional shell spec.
 * When a ball enters the trigger, HandleCollision collects the pin and bends the ball's path.
 * Collect raises PinCollectEvent, plays the break sounds, and for a bomb collects nearby pins in a
 * chain. Collection turns collisions off at once and hides the pin when the "Collect" effects end.
 * Start and GameReset restore the pin through EnablePin, and a shell keeps the collider off until
 * ShellBroke.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Lanviria;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public abstract class Pin : Toy
{
	#region ===[ ENUMERATION ]=================================================

	public enum Shape
	{
		Round,
		Block,
	}
	
	public enum Style
	{
		Blue,
		Green,
		Orange,
		Purple,
		White,
		Bomb,
		Cell,
		
		/// <summary>
		/// Styles below 50 are collectable; Rigid sits at 50, and numCollectablePinStyles counts
		/// Blue..Cell as contiguous from 0.
		/// </summary>
		Rigid = 50,
	}
	
	public enum Shell
	{
		None,
		Cap,
	
		/// <summary>
		/// Shells below 50 (None, Cap) count as breakable; Bumper and Plinko (51) do not.
		/// </summary>
		Bumper = 50,
		Plinko,
	}

	#endregion ================================================================
	#region ===[ PUBLIC EVENTS ]===============================================

	/// <summary>
	/// Static, so listeners get collects and shell hits from every pin.
	/// </summary>
	public static event Toy.ToyEventHandler<EventArgsPin> PinCollectEvent;
	public static event Toy.ToyEventHandler<EventArgsPin> PinShellHitEvent;
	
	#endregion ================================================================
	#region ===[ PUBLIC MEMBERS ]==============================================
	
	public virtual int score
	{
		get
		{
			// -9999 is returned when no spec is attached.
			if(m_PinSpec != null)
				return m_PinSpec.score;
			else
				return -9999;
		}
	}
	
	public Style style
	{
		get{ return m_Style; }
	}
	
	public virtual Shape shape
	{
		get{ return Shape.Round; }
	}
	
	public Shell shell
	{
		get{ return m_Shell; }
	}
	
	public bool isCollected
	{
		get{ return m_IsCollected; }
	}
	
	public bool isCollectable
	{
		get { return GetIsCollectableStyle(m_Style); }
	}
	
	public PinSpec pinSpec
	{
		get{ return m_PinSpec; }
		set{ m_PinSpec = value; }
	}
	
	public PinShellSpec pinShellSpec
	{
		get{ return m_PinShellSpec; }
		set{ m_PinShellSpec = value; }
	}
	
	public static int numCollectablePinStyles
	{
		// Cell is 6, so this is 7.
		get{ return (int) Style.Cell + 1; }
	}

	#endregion ================================================================
	#region ===[ PUBLIC METHODS ]==============================================
	
	public static bool GetIsCollectableStyle(Style style_)
	{
		return ((int)style_) < (int)Style.Rigid;	
	}
	
	public static bool GetIsBreakableShell(Shell shell_)
	{
		return ((int)shell_) < (int)Shell.Bumper;
	}

	#endregion ================================================================
	#region ===[ PRIVATE MEMBERS ]=============================================

	[SerializeField]
	protected Style m_Style;
	/// <summary>
	/// Set by Collect and cleared only by EnablePin.
	/// </summary>
	protected bool m_IsCollected;
	
	[SerializeField]
	protected PinSpec m_PinSpec;
	[SerializeField]
	protected Shell m_Shell;
	[SerializeField]
	protected PinShellSpec m_PinShellSpec;

	#endregion ================================================================
	#region ===[ PROTECTED METHODS ]===========================================

	/// <summary>
	/// Each subclass maps its own style to a prefab under Prefabs/PinSpecs for RefreshSpec.
	/// </summary>
	protected abstract string GetSpecPrefabName();

	
	//-------------------------------------------------------------------------
	#endregion ================================================================
	#region ===[ MONO METHODS ]================================================

	protected override void OnDestroy()
	{ }

	//-------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();
		
		// Rebuilds a missing spec at run time so the rest of Start has one to use.
		if(m_PinSpec == null)
		{
			Helpers.LogWarning(name + "'s PinSpec was missing.  Try running Evsaria/Force Refresh PinSpec in editor's menu");
			RefreshSpec();
		}
		EnablePin();
		
		// Removes the spec's debug marker in play.
		Destroy(m_PinSpec.debugMarkerGob);
	}
	
	//-------------------------------------------------------------------------
	#endregion ================================================================
	#region ===[ PUBLIC METHODS ]==============================================

	public void Collect(bool playSound_)
	{
		// The guard makes repeat calls and non-collectable styles do nothing.
		if (!m_IsCollected && GetIsCollectableStyle(m_Style))
		{
			// Set before the bomb loop, so neighbours that reach back to this pin return at once
			// and the chain cannot loop.
			m_IsCollected = true;
			
			Helpers.EnableColliders2D(gameObject, false);
			
			TriggerCollectEffects();
			
			if (m_Style == Style.Blue)
			{
				// Integer division picks the sound tier, e.g. multiplier 25 with 10 per tier gives
				// 2, which plays "_020"; 9 or more plays "_090". The divisor must be nonzero, and
				// the division runs even when playSound_ is false.
				int soundIndexSeed = Game.instance.scoringSystem.multiplier / Game.instance.pinBreakSfxQuantityInTier;
				if (playSound_)
					switch(soundIndexSeed)
					{    case 0: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_000")); break;
						case 1: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_010")); break;
			     		case 2: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_020")); break;
						case 3: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_030")); break;
						case 4: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_040")); break;
						case 5: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_050")); break;
						case 6: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_060")); break;
						case 7: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_070")); break;
						case 8: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_080")); break;
						default: new PoolableReference<AudioObject>(AudioController.Play("pin_break_blue_090")); break;	
					}
				SafeSendEvent(PinCollectEvent, new EventArgsPin(this));
				
			}
			else if (m_Style == Style.Bomb)
			{
				if (playSound_)
					new PoolableReference<AudioObject>(AudioController.Play("pin_break_bomb"));
				
				SafeSendEvent(PinCollectEvent, new EventArgsPin(this));
				
				// Every other pin within bombRadius is collected silently. A bomb among them
				// repeats the sweep, so one event fires per collected pin, each bomb before its
				// neighbours.
				Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, m_PinSpec.bombRadius);
				for (int i = 0; i < colliders.Length; ++i)
				{
					Pin pin = colliders[i].GetComponent<Pin>();
					if (pin != null && pin != this)
					{
						pin.Collect(false);
					}
				}
			}else{
				SafeSendEvent(PinCollectEvent, new EventArgsPin(this));
			}
		}
	}
	
	//-------------------------------------------------------------------------
	protected virtual void OnCollisionEnter2D(Collision2D collision_)
	{
		// Bump effects play only for collectable styles.
		if (GetIsCollectableStyle(m_Style))
		{
			PresentationEffect.TriggerAll(gameObject, "Bump");
		}
	}

	//-------------------------------------------------------------------------
	protected virtual void OnTriggerEnter2D(Collider2D collider_)
	{
		// A non-ball collider gives null, and HandleCollision ignores it.
		Ball ball = collider_.gameObject.GetComponent<Ball>();
		HandleCollision(ball);	
	}

	//-------------------------------------------------------------------------
	public virtual bool HandleCollision(Ball ball_)
	{
		bool preventEffectTrigger = false;
		
		if (!m_IsCollected && ball_ != null)
		{
			// Collect ignores non-collectable styles, but the ball is still deflected below. Since
			// such pins never become collected, this happens on every entry.
			Collect(true);
			
			float sqrMagnitude;
			sqrMagnitude = ball_.rigidbody2D.velocity.sqrMagnitude;

			// The speed > 0 test also keeps UpdateVelocityA from dividing by zero.
			if (!ball_.rigidbody2D.isKinematic && sqrMagnitude > 0)
			{
				switch(Main.instance.pinPhysics)
				{
				case Main.PinPhysics.VelocityA:
					UpdateVelocityA(ball_);
					break;
					
				default:
					Helpers.LogError("Other physics modes no longer supported");
					break;
				}
			}
		}
		
		return preventEffectTrigger;
	}

	//-------------------------------------------------------------------------
	private void UpdateVelocityA(Ball ball_)
	{
		// Normal points from the pin center to the ball's last position.
		Vector2 normal = (Vector2)(ball_.lastPosition - transform.position);
		normal.Normalize();
		
		float ballSpeed = ball_.rigidbody2D.velocity.magnitude;
		Vector2 ballDirection = ball_.rigidbody2D.velocity / ballSpeed;
		
		if (!ball_.GetIsWreckingBall())
		{
			// Below this speed the velocity bends toward the reflection; at or above it, the ball
			// is only slowed.
			float resistMax = 19f;
			
			if (ballSpeed < resistMax)
			{
				Vector2 reflectedVelocity = Vector3.Reflect(ball_.rigidbody2D.velocity, normal);
				
				// Example: speed 9.5 moving straight down (y = -1) gives 1 - 0.5 = 0.5, then 0.5 +
				// 0.30 = 0.8 after the adjustment. Moving up at y = 0.6 gives 0.5 - 0.03 = 0.47.
				float resist = 1.0f - (ballSpeed / resistMax);
				
				// The more the ball is moving down, the more influence we want the reflected direction to
				// have (So that the ball can escape)
				if (ballDirection.y > 0)
				{
					resist = Mathf.Clamp01(resist + (0.05f * -ballDirection.y));
				}
				else
				{
					resist = Mathf.Clamp01(resist + (0.30f * -ballDirection.y));
				}
				
				// resist is clamped to 0..1, so 0 keeps the velocity and 1 takes the full
				// reflection.
				Vector2 newVel = Vector3.Lerp(ball_.rigidbody2D.velocity, reflectedVelocity, resist);
				
				ball_.rigidbody2D.velocity = newVel;
			}
			else
			{
				// A fast ball keeps 85% of its speed moving up and 75% otherwise; wrecking balls
				// skip all of this.
				if (ballDirection.y > 0)
				{
					ball_.rigidbody2D.velocity *= 0.85f;
				}
				else
				{
					ball_.rigidbody2D.velocity *= 0.75f;
				}
			}
		}

		// add some torque to the ball that will make it slowly change direction
		float torque = 80f;

		// The sign of the cross product's z picks the spin direction; z > 0 gives -80.
		Vector3 cross = Vector3.Cross(ballDirection, normal);

		if (cross.z > 0)
			torque = -torque;

		// Existing spin is damped before the fixed torque is added.
		ball_.rigidbody2D.angularVelocity *= 0.75f;
		ball_.rigidbody2D.AddTorque(torque);
	}

	//-------------------------------------------------------------------------
	private void TriggerCollectEffects()
	{
		// TriggerAll returns how long the effects last, which sets when the pin is hidden.
		float delay = PresentationEffect.TriggerAll(gameObject, "Collect");
		
		// Collisions stop at once, so the ball cannot hit the pin again while the effects play.
		Helpers.EnableCollisions(gameObject, false);
		
		StartCoroutine(WaitUntilCollectEffectsFinished(delay));
	}
	
	//-------------------------------------------------------------------------
	private IEnumerator WaitUntilCollectEffectsFinished(float delay_)
	{
		yield return new WaitForSeconds(delay_);
		
		DisablePin();
	}
	
	//-------------------------------------------------------------------------
	private void DisablePin()
	{
		// Runs after the effect delay; GameReset brings the pin back through EnablePin.
		collider2D.enabled = false;
		Helpers.EnableRendering(  m_PinSpec.gameObject, false);
	}
	
	//-------------------------------------------------------------------------
	private void EnablePin()
	{
		// Shared by Start and GameReset to undo any collection.
		m_IsCollected = false;
		
		if (m_PinShellSpec == null)
		{
			if (!GetIsCollectableStyle(m_Style))
			{
				Helpers.LogWarning(name + " is not a collectable style pin, but it has no shell!");
			}
			
			// With no shell, the pin is live and visible.
			collider2D.enabled = true;
			Helpers.EnableRendering(m_PinSpec.gameObject, true);
		}
		else
		{
			// We must have a shell if we make it this far...
			collider2D.enabled = false;
			
			// With a shell, the pin's own collider stays off until ShellBroke. The spec is visible
			// only for shells below Bumper.
			if (GetIsBreakableShell(m_Shell))
			{
				Helpers.EnableRendering(m_PinSpec.gameObject, true);
			}
			else
			{
				Helpers.EnableRendering(m_PinSpec.gameObject, false);
			}
		}
	}
	
	//-------------------------------------------------------------------------
	protected override void GameReset()
	{
		base.GameReset();
		
		EnablePin();
	}

	//-------------------------------------------------------------------------
	public void ChangeStyle(Style style_)
	{
		m_Style = style_;
		// Swaps the spec child to the one matching the new style.
		RefreshSpec();
	}

	//-------------------------------------------------------------------------
	public	void RefreshSpec()
	{
		GameObject specGob = null;
		
		// The old spec is destroyed first so only one spec child stays under the pin.
		if(m_PinSpec != null)
			Destroy(m_PinSpec.gameObject);
		
		string specPrefabName = GetSpecPrefabName();
		
		// The prefab name comes from the subclass.
		specGob = Instantiate(Resources.Load("Prefabs/PinSpecs/" + specPrefabName), Vector3.zero, Quaternion.identity) as GameObject;
		
		if (specGob != null)
		{
			// The spec is aligned to the pin with an identity local transform.
			specGob.transform.parent = this.transform;
			specGob.transform.localPosition = Vector3.zero;
			specGob.transform.localRotation = Quaternion.identity;
			specGob.transform.localScale = Vector3.one;
			m_PinSpec = specGob.GetComponent<PinSpec>();
			m_PinSpec.gameObject.SetActive(true);
		}
		
		if(m_PinSpec == null)
			Helpers.LogError("m_PinSpec is NULL");
	}

	//-------------------------------------------------------------------------
	public static string GetSpecPrefabName(Style style_, Shape shape_)
	{
		string specName = null;
		
		// Dispatches to the shape's own table; an unknown shape logs and returns null.
		switch(shape_)
		{
		case Shape.Round:
			specName = PinRound.GetSpecPrefabName(style_);
			break;
		
		case Shape.Block:
			specName = PinBlock.GetSpecPrefabName(style_);
			break;
			
		default:
			Helpers.LogError("GetSpecPrefabName: Unknown Pin Shape " + shape_);
			break;
		}
		
		return specName;
	}
	
	//-------------------------------------------------------------------------
	public static string GetShellSpecPrefabName(Shell shell_, Shape shape_)
	{
		string specName = null;
		
		switch(shape_)
		{
		case Shape.Round:
			specName = PinRound.GetShellSpecPrefabName(shell_);
			break;
		
		case Shape.Block:
			specName = PinBlock.GetShellSpecPrefabName(shell_);
			break;
			
		default:
			Helpers.LogError("GetShellSpecPrefabName: Unknown Pin Shape " + shape_);
			break;
		}
		
		return specName;
	}

	//-------------------------------------------------------------------------
	#endregion ================================================================
	#region ===[ SHELL METHODS ]================================================

	public void ShellHit()
	{
		// Reports the hit only; breaking the shell is signalled through ShellBroke.
		SafeSendEvent(PinShellHitEvent, new EventArgsPin(this));
	}
	
	//-------------------------------------------------------------------------
	public void ShellBroke()
	{
		// Lets the ball reach the pin's own trigger once the shell is gone.
		collider2D.enabled = true;
	}

	//-------------------------------------------------------------------------
	public void SetAsTeleportDestination()
	{
		// Does nothing when the pin has no shell spec.
		if (m_PinShellSpec != null)
		{
			m_PinShellSpec.SetAsTeleportDestination();
		}
	}

	//-------------------------------------------------------------------------
	#endregion ================================================================
}
///! @}
}
