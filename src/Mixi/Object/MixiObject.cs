/*
 * A node of the object tree. Each object carries a type, a display name, a visited flag and a
 * table of named string values. A leaf always reports the same shared read-only empty list as its
 * children, so callers can loop over any node's Children without checking IsLeaf. Adding to that
 * list throws NotSupportedException.
 */
using System.Collections;

namespace Mixi.Object
{
	//======================================================================
	//	Mixi.Object.MixiObject
	//	mixi上のオブジェクト(日記、人、コミュニティなど)
	//======================================================================
	public class MixiObject
	{
		//-----------------------------------------------------
		//	フィールド
		//-----------------------------------------------------
		private static readonly ArrayList noChildren = ArrayList.ReadOnly(new ArrayList());

		private MixiObjectType type;
		private string name;
		private bool visited;
		private Hashtable values = new Hashtable();

		//-----------------------------------------------------
		//	[constructor]
		//-----------------------------------------------------
		public MixiObject(MixiObjectType type, string name) {
			this.type = type;
			this.name = name;
		}

		//-----------------------------------------------------
		//	functions/properties
		//-----------------------------------------------------
		public MixiObjectType Type {
			get {
				return this.type;
			}
		}

		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		public bool Visited {
			get {
				return this.visited;
			}
			set {
				this.visited = value;
			}
		}

		public virtual bool IsLeaf {
			get {
				return true;
			}
		}

		public virtual ArrayList Children {
			get {
				return noChildren;
			}
		}

		//-----------------------------------------------------
		//	名前つきの値 (o["Url"] はサイトのルートからの相対URL)
		//-----------------------------------------------------
		public string this[string key] {
			get {
				// Hashtable gives null for a key that was never set, so a missing value reads as
				// null rather than throwing.
				return (string)this.values[key];
			}
			set {
				this.values[key] = value;
			}
		}

		/// <summary>
		/// Exposes the live table so MixiObjectRoot.WriteObject can enumerate every stored value,
		/// including keys it does not know by name.
		/// </summary>
		internal Hashtable Values {
			get {
				return this.values;
			}
		}
	}
}
