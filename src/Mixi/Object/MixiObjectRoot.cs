/*
 * Root of the object tree and its storage. Init builds the first-run tree: two tabs of list
 * folders. Save writes the whole tree as nested MixiObject elements in a UTF-8 XML file, and Load
 * rebuilds it from such a file. WriteObject and ReadObject mirror each other: attributes carry the
 * type, name and flags, Value elements carry the named values, and nested MixiObject elements
 * carry the children in order. ReadObject chooses each node's class from its Type attribute, so
 * the kind of every node survives a save and a load.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Mixi.Object
{
	//======================================================================
	//	Mixi.Object.MixiObjectRoot
	//	オブジェクトツリーのルート
	//======================================================================
	public class MixiObjectRoot : MixiObjectComponent
	{
		//-----------------------------------------------------
		//	FilePath
		//	実行ファイルと同じフォルダに保存する
		//-----------------------------------------------------
		public static readonly string FilePath = Path.Combine(Application.StartupPath, "mixiobject.xml");

		//-----------------------------------------------------
		//	[constructor]
		//-----------------------------------------------------
		public MixiObjectRoot() : base(MixiObjectType.ROOT, "") {
		}

		//-----------------------------------------------------
		//	Init
		//	初回起動時のツリー
		//-----------------------------------------------------
		public void Init() {
			// Clearing first lets Init reset a root that already holds a loaded tree.
			this.Children.Clear();

			MixiObjectComponent friend = new MixiObjectComponent(MixiObjectType.TAB, "マイミク");
			// The latest lists get 20, while the full lists get 0, which the tests show the side
			// bar treats as no limit.
			friend.Children.Add(CreateFolder("マイミク最新日記", 20, "new_friend_diary.pl", MixiObjectType.DIARY));
			friend.Children.Add(CreateFolder("日記コメント記入履歴", 20, "new_comment.pl", MixiObjectType.DIARYCOMMENT));
			friend.Children.Add(CreateFolder("マイミク一覧", 0, "list_friend.pl", MixiObjectType.PERSON));
			this.Children.Add(friend);

			MixiObjectComponent community = new MixiObjectComponent(MixiObjectType.TAB, "コミュニティ");
			community.Children.Add(CreateFolder("コミュニティ最新書き込み", 20, "new_bbs.pl", MixiObjectType.BBS));
			community.Children.Add(CreateFolder("コミュニティ一覧", 0, "list_community.pl", MixiObjectType.COMMUNITY));
			this.Children.Add(community);
		}

		//-----------------------------------------------------
		//	CreateFolder
		//	一覧ページ <ul class="list"><li><a href="URL">名前</a></li>...</ul> を読むフォルダ
		//-----------------------------------------------------
		private static MixiObjectFactoryFolder CreateFolder(string name, int maxChildren, string url, MixiObjectType itemType) {
			MixiObjectFactoryFolder folder = new MixiObjectFactoryFolder(name);
			folder.MaxChildren = maxChildren;

			MixiObject factory = new MixiObject(MixiObjectType.FACTORY, name);
			factory["Url"] = url;
			// The name is stored as a string so that MixiObjectFactoryFolder can turn it back into
			// the enum with Enum.Parse.
			factory["ItemType"] = itemType.ToString();
			// (?s) lets . match newlines so the range can span a list written over many lines, and
			// the lazy .*? stops at the first </ul>.
			factory["CompleteRange"] = "(?s)<ul class=\"list\">.*?</ul>";
			// The url and name groups are the ones page_DownloadComplete reads. Because the name
			// allows [^<]*, a link whose text contains a tag does not match.
			factory["ItemPattern"] = "<li><a href=\"(?<url>[^\"]*)\">(?<name>[^<]*)</a></li>";
			folder.Children.Add(factory);
			return folder;
		}

		//-----------------------------------------------------
		//	Save
		//	ツリー全体を保存
		//-----------------------------------------------------
		public void Save(string path) {
			// The file is created or overwritten. Close in the finally block releases it even when
			// writing throws, but a throw midway leaves a truncated file that Load would reject.
			XmlTextWriter writer = new XmlTextWriter(path, Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			try {
				writer.WriteStartDocument();
				WriteObject(writer, this);
				writer.WriteEndDocument();
			} finally {
				writer.Close();
			}
		}

		private static void WriteObject(XmlWriter writer, MixiObject o) {
			writer.WriteStartElement("MixiObject");
			writer.WriteAttributeString("Type", o.Type.ToString());
			writer.WriteAttributeString("Name", o.Name);
			// Boolean.ToString gives "True" or "False", which Boolean.Parse in ReadObject reads
			// back.
			writer.WriteAttributeString("Visited", o.Visited.ToString());
			// The root and factory folders are components too, so they also get Expanded, and a
			// factory folder additionally gets MaxChildren.
			if (o is MixiObjectComponent) {
				writer.WriteAttributeString("Expanded", ((MixiObjectComponent)o).Expanded.ToString());
			}
			if (o is MixiObjectFactoryFolder) {
				writer.WriteAttributeString("MaxChildren", ((MixiObjectFactoryFolder)o).MaxChildren.ToString());
			}
			// The Hashtable's enumeration order is not fixed, but ReadObject sets values by name,
			// so order does not matter. A null value is written as empty text and reads back as an
			// empty string.
			foreach (DictionaryEntry value in o.Values) {
				writer.WriteStartElement("Value");
				writer.WriteAttributeString("Name", (string)value.Key);
				writer.WriteString((string)value.Value);
				writer.WriteEndElement();
			}
			// Leaves return the shared empty list, so the recursion needs no type check.
			foreach (MixiObject c in o.Children) {
				WriteObject(writer, c);
			}
			writer.WriteEndElement();
		}

		//-----------------------------------------------------
		//	Load
		//	ツリー全体を読み込む (読めないファイルは例外)
		//-----------------------------------------------------
		public void Load(string path) {
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			// A root element without a Type attribute gives an empty string here, so it is
			// rejected too.
			if (doc.DocumentElement.GetAttribute("Type") != MixiObjectType.ROOT.ToString()) {
				throw new XmlException("MixiObject のルートがありません : " + path);
			}
			// The parse and the root check come before this line, so a file that is not XML or has
			// the wrong root leaves the current tree untouched.
			this.Children.Clear();
			ReadObject(doc.DocumentElement, this);
		}

		private static void ReadObject(XmlElement element, MixiObject o) {
			// GetAttribute returns an empty string for a missing attribute, which Boolean.Parse
			// and Int32.Parse reject with FormatException. Every element must therefore carry
			// Visited, components must carry Expanded, and factory folders must carry MaxChildren.
			o.Visited = Boolean.Parse(element.GetAttribute("Visited"));
			if (o is MixiObjectComponent) {
				((MixiObjectComponent)o).Expanded = Boolean.Parse(element.GetAttribute("Expanded"));
			}
			if (o is MixiObjectFactoryFolder) {
				((MixiObjectFactoryFolder)o).MaxChildren = Int32.Parse(element.GetAttribute("MaxChildren"));
			}
			// ChildNodes also holds whitespace and text nodes, which the as-cast turns into null
			// and skips.
			foreach (XmlNode node in element.ChildNodes) {
				XmlElement e = node as XmlElement;
				if (e == null) {
					continue;
				}
				// Elements are told apart only by name: Value sets a named value, and any other
				// element is read as a child object.
				if (e.Name == "Value") {
					o[e.GetAttribute("Name")] = e.InnerText;
					continue;
				}
				MixiObjectType type = (MixiObjectType)Enum.Parse(typeof(MixiObjectType), e.GetAttribute("Type"));
				string name = e.GetAttribute("Name");
				MixiObject child;
				// Any type other than FACTORYFOLDER, TAB or FOLDER becomes a leaf. A leaf element
				// must contain no child objects, since adding to the read-only empty list throws.
				if (type == MixiObjectType.FACTORYFOLDER) {
					child = new MixiObjectFactoryFolder(name);
				} else if (type == MixiObjectType.TAB || type == MixiObjectType.FOLDER) {
					child = new MixiObjectComponent(type, name);
				} else {
					child = new MixiObject(type, name);
				}
				// Each child is filled in completely before it is attached, so children keep the
				// order they have in the file.
				ReadObject(e, child);
				o.Children.Add(child);
			}
		}
	}
}
