#pragma warning disable 1591

namespace DalraNix {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Novell.MonoDroid.Build.Tasks", "1.0.0.0")]
	public class Resource {

		public Resource() {
		}
		public static void UpdateIdValues() {
		}
		public class Attribute {
			
			private Attribute() {
			}
		}
		public class Drawable {
			public const int Icon = 2130837504;
			public const int splash = 2130837505;
			public const int splashportrait = 2130837506;
			private Drawable() {
			}
		}
		public class Id {
			public const int myButton = 2131099648;
			private Id() {
			}
		}
		public class Layout {
			public const int Main = 2130903040;
			private Layout() {
			}
		}
		public class String {
			public const int app_name = 2130968577;
			public const int hello = 2130968576;
			private String() {
			}
		}
		public class Style {
			public const int Theme_Splash = 2131034112;
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
