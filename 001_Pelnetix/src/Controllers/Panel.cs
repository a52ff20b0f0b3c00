/*
 * Pairs the settings for one onboarding panel with the view that will show them.
 */
namespace Pelnetix.Controllers
{
	using Pelnetix.Models;
	using Pelnetix.Services;
	using Pelnetix.Views;
	using WelbeBex.Xplat;
	using WelbeBex.Xplat.UI;
	using WelbeBex.Xplat.UI.Droid;
	using Android.Content;
	using Android.Webkit;
	using static Android.Print.PrintAttributes;
	using Android.Views.Animations;
	using Android.Views;
	using System.ComponentModel;
	using static Pelnetix.Views.OnboardingPanel;

	internal struct Panel
	{
		public OnboardingPanel.Config Config;
		public OnboardingPanel View;

		/// <summary>
		/// Only Config is filled in here; View starts null, and a null frame or page ID is passed
		/// into Config unchanged.
		/// </summary>
		public Panel (string animationName, string description, string startFrame = null, string endFrame = null, int? linksToPageID = null)
		{
			Config = new OnboardingPanel.Config { AnimationName = animationName, Description = description, StartFrame = startFrame, EndFrame = endFrame, LinksToPageID = linksToPageID };
			View = null;
		}
	}
}
