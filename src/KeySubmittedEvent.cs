/*
 * MainWindow hands out this callback to receive a submitted Key.
 */
namespace Pelmerel.Connect.Product.Installer
{
	public delegate void KeySubmittedEvent(Key key);
}
