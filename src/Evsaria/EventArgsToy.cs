/*
 * Event payload carrying one Toy, fixed at construction.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsToy : System.EventArgs
	{
		public Toy toy;


		public EventArgsToy(Toy toy_)
		{
			toy = toy_;
		}
	
	}
}
