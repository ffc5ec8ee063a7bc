/*
 * Orders widgets by name: non-numeric names come before numeric ones, and within each group the
 * order is descending, or ascending when Reverse is set.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
	[RequireComponent(typeof(BaseLayout2))]
	[AddComponentMenu("Braredex/UI/Layouts/Layout Sort By Name")]
	public class LayoutSortByName : LayoutSort
	{
		#region Fields in inspector

		public bool Reverse;

		#endregion

		public override Comparison<UIWidget> SortFunction
		{
			get
			{
				return delegate(UIWidget a, UIWidget b)
				{
					int intA;
					if (!int.TryParse(a.name, out intA))
					{
						int intB;
						if (int.TryParse(b.name, out intB))
						{
							return -1;
						}
						return string.CompareOrdinal(a.name, b.name) * (Reverse ? 1 : -1);
					}

					int val;
					if (!int.TryParse(b.name, out val))
					{
						return 1;
					}

					// Example: names 10 and 2 give (10 - 2) * -1, so 10 comes first unless
					// Reverse.
					return (intA - val) * (Reverse ? 1 : -1);
				};
			}
		}
	}
}
