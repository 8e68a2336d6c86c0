/*
 * Sets up a XAML-compiled content page that acts as both a speech-recognition parent and a
 * device-player client, and creates its TestController with the page itself as both constructor
 * arguments.
 */
using FFImageLoading;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Tasklet;
using BridaVan.Quarivan.Client.Shared.Helpers;
using BridaVan.Quarivan.Client.Shared;
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Shared.Database;
using BridaVan.Quarivan.Speaking.Controls;
using BridaVan.Quarivan.Speaking.Tests;
using BridaVan.Quarivan.Speaking.Tests.Device;
using BridaVan.Quarivan.Speaking.Controls.Device;
using BridaVan.Quarivan.Shared.Device;
using Plugin.StoreReview;

namespace BridaVan.Quarivan.Client.Phone.Speaking.Tests
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TestPage : ContentPage, ISpeechRecognitionParent, IDevicePlayerClient
	{
		/// <summary>
		/// Assigned once in the constructor and public, so other code reaches the controller
		/// through the page.
		/// </summary>
		public TestController Controller;

        public TestPage()
        {
			InitializeComponent();
			// Runs after InitializeComponent, so the page's XAML-declared elements already exist
			// when the controller receives the page.
			Controller = new TestController(this, this);
		}
	}
}
