/*
 * A tree node that holds children. IsLeaf is false, and Children returns the node's own mutable
 * list, which other code fills and clears directly. Expanded records whether the node is open, and
 * MixiObjectRoot saves and reloads it with the rest of the tree.
 */
using System.Collections;

namespace Mixi.Object
{
	//======================================================================
	//	Mixi.Object.MixiObjectComponent
	//	子を持つオブジェクト(ルート、タブ、フォルダ)
	//======================================================================
	public class MixiObjectComponent : MixiObject
	{
		//-----------------------------------------------------
		//	フィールド
		//-----------------------------------------------------
		private ArrayList children = new ArrayList();
		private bool expanded;

		//-----------------------------------------------------
		//	[constructor]
		//-----------------------------------------------------
		public MixiObjectComponent(MixiObjectType type, string name) : base(type, name) {
		}

		//-----------------------------------------------------
		//	functions/properties
		//-----------------------------------------------------
		public override bool IsLeaf {
			get {
				return false;
			}
		}

		/// <summary>
		/// Returns the live list, not a copy, so any change a caller makes to it changes this
		/// node's children at once.
		/// </summary>
		public override ArrayList Children {
			get {
				return this.children;
			}
		}

		public bool Expanded {
			get {
				return this.expanded;
			}
			set {
				this.expanded = value;
			}
		}
	}
}
