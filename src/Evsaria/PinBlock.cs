/*
 * Block-shaped pin. After the base Start, it applies the spec's physics material override if there
 * is one; otherwise it makes its collider a trigger, so balls pass through and are handled by
 * Pin's trigger logic. It maps styles and shells to block prefab names and registers itself with
 * Game.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{

public class PinBlock : Pin 
{	
	#region ===[ MEMBER METHODS ]==============================================
	#region MONO METHODS ......................................................
	protected override void Start()
	{
		base.Start();
		
		if (m_PinSpec.physicsMaterialOverride != null)
		{
			collider2D.sharedMaterial = m_PinSpec.physicsMaterialOverride;

			// Poke the collider so the PhysicsMaterial will take effect
			collider2D.enabled = false;
			collider2D.enabled = true;
		}
		else
		{
			// With no override, the ball goes through the block, and OnTriggerEnter2D collects it
			// and bends the ball instead of a physical bounce.
			collider2D.isTrigger = true;
		}
	}
	#endregion .................................................................
	#region PROTECTED METHODS .................................................
	protected override string GetSpecPrefabName()
	{
		// RefreshSpec reaches the block table through this override.
		return GetSpecPrefabName(m_Style);
	}
	
	public static string GetSpecPrefabName(Style style_)
	{
		string specName = null;
		
		// Every Style member has a name here; any other value returns null.
		switch(style_)
		{
		case Style.Blue:
			specName = "PinSpecBlockBlue";
			break;
		
		case Style.Green:
			specName = "PinSpecBlockGreen";
			break;
		
		case Style.Orange:
			specName = "PinSpecBlockOrange";
			break;
		
		case Style.Purple:
			specName = "PinSpecBlockPurple";
			break;
		
		case Style.White:
			specName = "PinSpecBlockWhite";
			break;
		
		case Style.Bomb:
			specName = "PinSpecBlockBomb";
			break;
		
		case Style.Cell:
			specName = "PinSpecBlockCell";
			break;
		
		case Style.Rigid:
			specName = "PinSpecBlockRigid";
			break;
		}
		
		return specName;
	}

	//-------------------------------------------------------------------------
	public static string GetShellSpecPrefabName(Shell shell_)
	{
		string specName = null;
		
		// Shell.None has no case and returns null.
		switch(shell_)
		{
		case Shell.Cap:
			specName = "PinShellSpecBlockCap";
			break;
		
		case Shell.Bumper:
			specName = "PinShellSpecBlockBumper";
			break;
		
		case Shell.Plinko:
			specName = "PinShellSpecBlockPlinko";
			break;
		}
		
		return specName;
	}

	//-------------------------------------------------------------------------
	protected override void RegisterWithGame()
	{
		// Block pins register themselves with Game by these two overrides.
		Game.instance.RegisterToy(this);
	}

	//-------------------------------------------------------------------------
	protected override void UnregisterWithGame()
	{
		Game.instance.UnregisterToy(this);
	}
	#endregion .................................................................
	#endregion ================================================================
	#region ===[ PUBLIC MEMBERS ]==============================================
	#region GET/SET PROPERTIES ................................................
	/// <summary>
	/// Makes Pin's static name lookups and callers treat this pin as a block.
	/// </summary>
	public override Shape shape
	{
		get{ return Shape.Block; }
	}
	#endregion .................................................................
	#endregion ================================================================
}
///! @}
}
