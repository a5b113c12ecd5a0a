/*
 * Two attribute classes for Spine skin and animation names; both store the same three constructor
 * arguments in members of SpineAttributeBase, and only the class tells which kind of name is
 * meant.
 */
namespace Spine.Unity {
	/// <summary>Spine Skin input string.</summary>
	public class SpineSkin : SpineAttributeBase {
		/// <summary>
		/// By default the prefix and data field are empty strings and includeNone is true.
		/// </summary>
		public SpineSkin (string startsWith = "",
		                  string dataField = "",
		                  bool includeNone = true) {
			this.startsWith = startsWith;
			this.dataField = dataField;
			this.includeNone = includeNone;
		}
	}

	/// <summary>Spine Animation input string.</summary>
	public class SpineAnimation : SpineAttributeBase {
		public SpineAnimation (string startsWith = "",
		                       string dataField = "",
		                       bool includeNone = true) {
			this.startsWith = startsWith;
			this.dataField = dataField;
			this.includeNone = includeNone;
		}
	}
}
