/*
 * Holds a pet profile answer. The item id is fixed at construction, with -1 passed as the
 * fallback, while the energy can be changed later through setEnergy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A character's equipped pet: its item and its energy.
	public class PetProfile
	{
		private readonly int _itemId;
		private int _energy;

		internal PetProfile(IDictionary d)
		{
			_itemId = Fields.Int(d, "itemId", -1);
			_energy = Fields.Int(d, "energy");
		}

		public int getItemId() { return _itemId; }
		public int getEnergy() { return _energy; }
		public void setEnergy(int energy) { _energy = energy; }
	}
}
