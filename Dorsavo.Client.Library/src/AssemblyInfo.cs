using System.Runtime.CompilerServices;

// The client program and the upgrader use internals of this library (ClientEntry.Init,
// PageBase.ShowXamlPage/ShowTabPage, LoginUserInfo's constructor and Current setter, AutoExecutor, ...).
[assembly: InternalsVisibleTo("Dorsavo.Client.Entry")]
[assembly: InternalsVisibleTo("Dorsavo.Client.Upgrade")]

// The default templates of the library's controls are in Themes/Generic.xaml.
[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]

// Markup built at run time (the query creator's cell templates) names the controls by this URI.
[assembly: System.Windows.Markup.XmlnsDefinition("http://www.dorsavo.net/ctrl", "Dorsavo.Controls")]
