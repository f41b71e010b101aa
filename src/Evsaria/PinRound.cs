namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{

/// <summary>
/// A round pin: its spec prefabs are the PinSpecRound* ones; it registers with the game as a
/// round pin (Toy's default registration under its own type).
/// </summary>
public class PinRound : Pin 
{	
	#region ===[ MEMBER METHODS ]==============================================
	#region MONO METHODS ......................................................
	protected override void Start()
	{
		base.Start();
		
		// As for blocks: with a material override the pin is solid and bounces; otherwise it is a
		// trigger collected on overlap.
		if (m_PinSpec.physicsMaterialOverride != null)
		{
			collider2D.sharedMaterial = m_PinSpec.physicsMaterialOverride;

			// Toggling the collider makes the new material take effect.
			collider2D.enabled = false;
			collider2D.enabled = true;
		}
		else
		{
			collider2D.isTrigger = true;
		}
	}
	#endregion .................................................................
	#region PROTECTED METHODS .................................................
	protected override string GetSpecPrefabName()
	{
		return GetSpecPrefabName(m_Style);
	}
	
	public static string GetSpecPrefabName(Style style_)
	{
		string specName = null;
		
		switch(style_)
		{
		case Style.Blue:
			specName = "PinSpecRoundBlue";
			break;
		
		case Style.Green:
			specName = "PinSpecRoundGreen";
			break;
		
		case Style.Orange:
			specName = "PinSpecRoundOrange";
			break;
		
		case Style.Purple:
			specName = "PinSpecRoundPurple";
			break;
		
		case Style.White:
			specName = "PinSpecRoundWhite";
			break;
		
		case Style.Bomb:
			specName = "PinSpecRoundBomb";
			break;
		
		case Style.Cell:
			specName = "PinSpecRoundCell";
			break;
		
		case Style.Rigid:
			specName = "PinSpecRoundRigid";
			break;
		}
		
		// Returns null for a style not listed here.
		return specName;
	}

	//-------------------------------------------------------------------------
	public static string GetShellSpecPrefabName(Shell shell_)
	{
		string specName = null;
		
		switch(shell_)
		{
		case Shell.Cap:
			specName = "PinShellSpecRoundCap";
			break;
		
		case Shell.Bumper:
			specName = "PinShellSpecRoundBumper";
			break;
		
		case Shell.Plinko:
			specName = "PinShellSpecRoundPlinko";
			break;
		}
		
		// Returns null for Shell.None, meaning no shell prefab.
		return specName;
	}
	#endregion .................................................................
	#endregion ================================================================
}
///! @}
}
