// Stand-in for VideoPlayerProxy from the C++/CLI VideoPlayer.dll: the player panels' helper for the
// seek-bar preview popup, single-frame captures and the screen scale. Frames come from the native
// decoder, which is not here: the popup shows nothing and the captures write nothing.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

public class VideoPlayerProxy
{
	public void NotifyPlayFromTimeMS ( double time_ms )
	{
	}

	public Task CaptureSingleFrame ( long video_id, string video_path, double time_ms, string encrypted )
	{
		return Task.CompletedTask;
	}

	public Task CaptureSingleFrameToPreview ( long video_id, string video_path, double time_ms, string encrypted )
	{
		return Task.CompletedTask;
	}

	public Task CaptureSingleFrameToFile ( long video_id, string video_path, double time_ms, string file_path, string encrypted )
	{
		return Task.CompletedTask;
	}

	public Task UpdatePlayerPopupAsync ( double x, double y, FrameworkElement element, long video_id, double time )
	{
		return Task.CompletedTask;
	}

	public void SetPopupPlacementTarget ( UIElement target )
	{
	}

	public void ShowPreviewPopup ()
	{
	}

	public void HidePreviewPopup ()
	{
	}

	/// <summary>
	/// The main window's horizontal scale from device-independent units to pixels; 1 when there
	/// is no window yet.
	/// </summary>
	public double GetScaleX ()
	{
		Window window = Application.Current?.MainWindow;
		return window != null ? VisualTreeHelper.GetDpi(window).DpiScaleX : 1.0;
	}

	public double GetScaleY ()
	{
		Window window = Application.Current?.MainWindow;
		return window != null ? VisualTreeHelper.GetDpi(window).DpiScaleY : 1.0;
	}
}
