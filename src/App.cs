using System.Windows;

namespace SpriteSheetGen;

public partial class App : Application
{
}
