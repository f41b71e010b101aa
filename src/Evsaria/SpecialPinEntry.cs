/*
 * Serializable pair of a pin style and an amount, filled in the Unity inspector and exposed
 * read-only at runtime.
 */
using System;

using UnityEngine;

using Lanviria;

namespace Evsaria {
	//--------------------------------------------------------------------------------
	// SpecialPinEntry
	//
	[System.Serializable]
	public class SpecialPinEntry {
		[SerializeField]
		private Pin.Style m_Style;

		/// <summary>
		/// Nothing in this class checks the amount, so zero or negative values pass through
		/// unchanged.
		/// </summary>
		[SerializeField]
		private int m_Amount;

		//--------------------------------------------------------------------------------
		// properties
		public Pin.Style style { get { return m_Style; } }
		public int amount { get { return m_Amount; } }


		//--------------------------------------------------------------------------------
		// constructor
		public SpecialPinEntry() {
		}
	}
}
