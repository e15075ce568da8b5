/*
 * A WPF control that connects the client to a remote video catalog server. The user enters
 * "host:port", and TryToConnect calls ConnectToRemoteServer, which calls AuthenticateWithCatalog;
 * the catalog and upload clients are stored only after authentication succeeds. When "use
 * credentials" is checked, the control also opens Windows share access to the server's video root.
 * Other code reads the resulting clients, session token, role, username and share access through
 * the getters. The Ping button sends an asynchronous ICMP echo; its static callback writes a
 * static message and then updates the instance saved in m_This.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Win32;
using ZalnoNia.RemoteCatalogService;
using ZalnoNia.RemoteCatalogUploadService;
using ZalnoNia.RemoteUserAuthService;
using static ZalnoNia.ServiceBindings;
using Xceed.Wpf.Toolkit;

namespace ZalnoNia;

public partial class Connect : UserControl, IComponentConnector
{
	/// <summary>
	/// Catalog client returned by GetRemoteService; it is set after a successful connection and
	/// becomes null when an attempt throws or authentication fails.
	/// </summary>
	private IVideoCatalogService m_VideoCatalog;

	/// <summary>
	/// Upload client; it is stored and cleared together with m_VideoCatalog.
	/// </summary>
	private IVideoCatalogUploadService m_VideoCatalogUpload;

	/// <summary>
	/// Authentication client; it is replaced on every authentication attempt.
	/// </summary>
	private IUserAuthService m_UserAuthService;

	/// <summary>
	/// Null when the server needs no login, has no auth endpoint, or authentication throws;
	/// otherwise the token from a successful login.
	/// </summary>
	private string m_SessionToken;

	private string m_Username;

	/// <summary>
	/// Starts as Viewer; it becomes Admin when the server needs no login or has no auth endpoint,
	/// and otherwise takes the role from the login result.
	/// </summary>
	private UserRole m_UserRole = UserRole.Viewer;

	/// <summary>
	/// Share access created only when credentials are enabled and the server's video root is a
	/// non-HTTP path.
	/// </summary>
	private UNCAccess m_UNC;

	/// <summary>
	/// Static because PingCompletedCallback is static; it holds the text that PingDone shows.
	/// </summary>
	private static string m_PingMessage;

	/// <summary>
	/// The control that last started a ping, so the static callback can reach its controls.
	/// </summary>
	private static Connect m_This = null;

	public Connect()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Only an empty current_connection counts as "not connected". Example: Init("host", "8080",
	/// "srv", "bob") shows the connected-as-user text for srv and bob, and fills server_url with
	/// "host:8080".
	/// </summary>
	public void Init(string default_url, string default_port, string current_connection, string current_username = null)
	{
		if (current_connection != "")
		{
			// Check if we're connected with authentication
			if (!string.IsNullOrEmpty(current_username))
			{
				// TryFindResource returns null for a missing key or a non-string resource, so the
				// English text is used instead.
				string connectedAs = Application.Current.TryFindResource("Status_CurrentlyConnectedToAsUser") as string ?? "Currently connected to {0} as {1}";
				active_connection.Content = string.Format(connectedAs, current_connection, current_username);
			}
			else
			{
				string connectedTo = Application.Current.TryFindResource("Status_CurrentlyConnectedTo") as string ?? "Currently connected to {0}";
				active_connection.Content = string.Format(connectedTo, current_connection);
			}
		}
		else
		{
			active_connection.Content = Application.Current.TryFindResource("Status_NotConnectedToServer") as string ?? "Currently not connected to server";
		}
		// GetRemoteServerName and GetRemoteServerPort later split this text at its last colon.
		server_url.Text = default_url + ":" + default_port;
		// Share credentials default to the current Windows user and domain; the password field is
		// left unchanged.
		cred_user.Text = Environment.UserName;
		cred_domain.Text = Environment.UserDomainName;
		catalog_username.Text = "admin";
		server_url.Focus();
		error_message.Text = "";
	}

	/// <summary>
	/// Authenticate with the VideoCatalog.IUserAuthService
	/// </summary>
	private async Task<bool> AuthenticateWithCatalog(string ip, string port)
	{
		try
		{
			// The scheme is always prefixed here, unlike the catalog URL, which keeps a scheme
			// that is already present.
			string serviceUrl = "http://" + ip + ":" + port + "/UserAuth/BasicHttpBinding_IUserAuthService/";
			var binding = CreateBasicHttpBinding();
			var endpoint = new EndpointAddress(serviceUrl);
			m_UserAuthService = new UserAuthServiceClient(binding, endpoint);

			// Check if authentication is required
			bool authRequired = await m_UserAuthService.IsAuthenticationRequiredAsync();
			// A server without login is treated as full access with no token.
			if (!authRequired)
			{
				info_message.Text = "Authentication not required (local mode)";
				m_SessionToken = null;
				m_UserRole = UserRole.Admin;
				return true;
			}

			// Authenticate
			string username = catalog_username.Text.Trim();
			string password = catalog_password.Password;

			// Empty fields fail before any login call is sent.
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
			{
				error_message.Text = "Username and password are required";
				return false;
			}

			var authResult = await m_UserAuthService.AuthenticateAsync(username, password);
			if (authResult.Success)
			{
				m_SessionToken = authResult.SessionToken;
				m_UserRole = authResult.Role;
				m_Username = username;
				string roleStr = authResult.Role.ToString();
				info_message.Text = $"Logged in as {username} ({roleStr})";
				return true;
			}
			else
			{
				// If the server gives no error text, "Invalid credentials" is shown instead.
				error_message.Text = "Login failed: " + (authResult.ErrorMessage ?? "Invalid credentials");
				return false;
			}
		}
		catch (EndpointNotFoundException)
		{
			// Service not available - might be an older server without auth
			info_message.Text = "Server does not support authentication";
			// A missing auth endpoint counts as success, so the connection continues with no token
			// and the Admin role.
			m_SessionToken = null;
			m_UserRole = UserRole.Admin;
			return true;
		}
		catch (Exception ex)
		{
			// Any other error fails the connection; m_UserRole keeps its previous value.
			error_message.Text = "Authentication failed: " + ex.Message;
			m_SessionToken = null;
			return false;
		}
	}

	/// <summary>
	/// Get the current session token for authenticated requests
	/// </summary>
	public string GetSessionToken()
	{
		return m_SessionToken;
	}

	/// <summary>
	/// Get the user's role
	/// </summary>
	public UserRole GetUserRole()
	{
		return m_UserRole;
	}

	/// <summary>
	/// Get the logged in username
	/// </summary>
	public string GetUsername()
	{
		return m_Username;
	}

	private async Task<IVideoCatalogService> ConnectToRemoteServer(string ip, string port)
	{
		busy_conecting.IsBusy = true;
		string message;
		try
		{
			string text = ip + ":" + port + "/VideoCatalog/BasicHttpBinding_IVideoCatalogService/";
			if (!text.Contains("://"))
			{
				text = "http://" + text;
			}
			var binding = CreateBasicHttpBinding();
			var endpoint = new EndpointAddress(text);
			var video_catalog = new VideoCatalogServiceClient(binding, endpoint);
			// If this call throws, control jumps to the catches below before any credential or
			// authentication step runs.
			long num_vid = await video_catalog.GetNofVideosAsync();
			if (use_credentials.IsChecked.GetValueOrDefault())
			{
				try
				{
					SharedRoots sharedRoots = await video_catalog.GetSharedRootsAsync();
					// Only a non-empty, non-HTTP video root is opened as a share; trailing
					// backslashes are trimmed first.
					if (sharedRoots.VideoRoot != "" &&
						!sharedRoots.VideoRoot.StartsWith("http://") &&
						!sharedRoots.VideoRoot.StartsWith("https://"))
					{
						string videoRoot = sharedRoots.VideoRoot.TrimEnd('\\');
						string username = cred_user.Text;
						string domain = cred_domain.Text;
						string password = cred_pw.Text;
						info_message.Text = "";
						m_UNC = new UNCAccess(videoRoot, username, domain, password);
						// A nonzero LastError is only reported in info_message; the connection
						// still goes on.
						if (m_UNC.LastError != 0)
						{
							// The code reports 1326 as a wrong user name or password, and shows
							// any other code as a number.
							if (m_UNC.LastError == 1326)
							{
								info_message.Text = Application.Current.TryFindResource("Status_IncorrectCredentials") as string ?? "The user name or password is incorrect.";
							}
							else
							{
								string errorFormat = Application.Current.TryFindResource("Status_ErrorSettingCredentials") as string ?? "Error setting credentials: {0}";
								info_message.Text = string.Format(errorFormat, m_UNC.LastError);
							}
						}
					}
				}
				catch (Exception ex2)
				{
					// Failures while setting up the share are shown but do not stop the
					// connection.
					string errorFormat = Application.Current.TryFindResource("Status_ErrorSettingCredentialsException") as string ?? "Error setting credentials: {0}";
					info_message.Text = string.Format(errorFormat, ex2.Message);
				}
			}
			string text2 = "http://" + ip + ":" + port + "/VideoCatalogUpload/BasicHttpBinding_IVideoCatalogUploadService/";
			var uploadBinding = CreateUploadHttpBinding();
			var uploadEndpoint = new EndpointAddress(text2);
			var video_catalog_upload = new VideoCatalogUploadServiceClient(uploadBinding, uploadEndpoint);

			// Authenticate with the catalog auth service
			if (!await AuthenticateWithCatalog(ip, port))
			{
				message = error_message.Text;
				busy_conecting.IsBusy = false;
				return null;
			}

			m_VideoCatalog = video_catalog;
			m_VideoCatalogUpload = video_catalog_upload;
			// Example: 42 videos gives "Connected to a catalog of 42 videos".
			message = string.Format(Application.Current.TryFindResource("Status_ConnectedToCatalog") as string ?? "Connected to a catalog of {0} videos", num_vid);
		}
		catch (EndpointNotFoundException)
		{
			// Both clients are cleared so the getters return null after a failed attempt.
			message = Application.Current.TryFindResource("Error_FailedConnectRemote") as string ?? "Failed to connect to remote server.\nMake sure the server is running and that the client and server are allowed through the firewall";
			m_VideoCatalog = null;
			m_VideoCatalogUpload = null;
		}
		catch (Exception ex4)
		{
			message = ex4.Message;
			m_VideoCatalog = null;
			m_VideoCatalogUpload = null;
		}
		error_message.Text = message;
		busy_conecting.IsBusy = false;
		// This is null after either catch, because both of them clear the field.
		return m_VideoCatalog;
	}

	public string GetRemoteServerUrl()
	{
		return server_url.Text.Trim();
	}

	/// <summary>
	/// "host:8080" gives "host"; text with no colon is returned whole.
	/// </summary>
	public string GetRemoteServerName()
	{
		string remoteServerUrl = GetRemoteServerUrl();
		int num = remoteServerUrl.LastIndexOf(":");
		if (num < 0)
		{
			return remoteServerUrl;
		}
		return remoteServerUrl.Substring(0, num);
	}

	public UNCAccess GetUNC()
	{
		return m_UNC;
	}

	/// <summary>
	/// "host:8080" gives "8080"; no colon, or a trailing colon, gives "", which TryToConnect
	/// rejects.
	/// </summary>
	public string GetRemoteServerPort()
	{
		string remoteServerUrl = GetRemoteServerUrl();
		int num = remoteServerUrl.LastIndexOf(":");
		if (num < 0)
		{
			return "";
		}
		return remoteServerUrl.Substring(num + 1);
	}

	public IVideoCatalogService GetRemoteService()
	{
		return m_VideoCatalog;
	}

	public IVideoCatalogUploadService GetRemoteUploadService()
	{
		return m_VideoCatalogUpload;
	}

	private void OnConnect(object sender, RoutedEventArgs e)
	{
		TryToConnect();
	}

	private void OnIpKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Return)
		{
			TryToConnect();
		}
	}

	private void OnUsernameKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Return)
		{
			// Marking the key as handled stops further processing of Enter, and focus moves on to
			// the password box.
			e.Handled = true;
			catalog_password.Focus();
		}
	}

	private void OnPasswordKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Return)
		{
			e.Handled = true;
			TryToConnect();
		}
	}

	/// <summary>
	/// Names shorter than two characters are rejected. The Connect button stays disabled for the
	/// whole attempt. Only a non-null catalog client makes the main window switch to its connected
	/// state.
	/// </summary>
	public async Task TryToConnect()
	{
		string remoteServerName = GetRemoteServerName();
		if (remoteServerName.Length < 2)
		{
			error_message.Text = Application.Current.TryFindResource("Status_EnterServerAddress") as string ?? "Please enter address of the server";
			return;
		}
		string remoteServerPort = GetRemoteServerPort();
		error_message.Text = Application.Current.TryFindResource("Status_Connecting") as string ?? "Connecting...";
		// This message replaces the "Connecting..." text set just above.
		if (remoteServerPort == "")
		{
			error_message.Text = Application.Current.TryFindResource("Status_EnterServerPort") as string ?? "Please enter [port] of the server [url]:[port]";
		}
		else
		{
			busy_conecting.IsBusy = true;
			string busyFormat = Application.Current.TryFindResource("Status_ConnectingTo") as string ?? "Connecting to {0}:{1}";
			busy_conecting.BusyContent = string.Format(busyFormat, remoteServerName, remoteServerPort);
			connect_btn.IsEnabled = false;
			m_VideoCatalog = await ConnectToRemoteServer(remoteServerName, remoteServerPort);
			if (m_VideoCatalog != null)
			{
				await MainWindow.m_MainWindow.SetConnectedToRemoteServer();
			}
			busy_conecting.IsBusy = false;
			connect_btn.IsEnabled = true;
		}
	}

	private void OnPing(object sender, RoutedEventArgs e)
	{
		string remoteServerName = GetRemoteServerName();
		// With an empty name the method returns silently, and the button and busy state are left
		// unchanged.
		if (remoteServerName == "")
		{
			return;
		}
		// This is set before sending so the static completion callback updates this control.
		m_This = this;
		ping_btn.IsEnabled = false;
		m_PingMessage = "";
		error_message.Text = Application.Current.TryFindResource("Status_Ping") as string ?? "Ping...";
		string busyFormat = Application.Current.TryFindResource("Status_PingTo") as string ?? "Ping to {0}";
		busy_conecting.BusyContent = string.Format(busyFormat, remoteServerName);
		busy_conecting.IsBusy = true;
		Ping ping = new Ping();
		ping.PingCompleted += PingCompletedCallback;
		string s = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
		byte[] bytes = Encoding.ASCII.GetBytes(s);
		// Timeout of 12000 milliseconds; the options set a TTL of 64 and forbid fragmentation.
		int num = 12000;
		PingOptions options = new PingOptions(64, dontFragment: true);
		Console.WriteLine("Time to live: {0}", options.Ttl);
		Console.WriteLine("Don't fragment: {0}", options.DontFragment);
		// The result arrives later in PingCompletedCallback.
		ping.SendAsync(remoteServerName, num, bytes, options, null);
	}

	/// <summary>
	/// Re-enables the Ping button, clears the busy overlay and shows the text built by the
	/// callback.
	/// </summary>
	private void PingDone()
	{
		ping_btn.IsEnabled = true;
		busy_conecting.IsBusy = false;
		error_message.Text = m_PingMessage;
	}

	/// <summary>
	/// /End callback
	/// </summary>
	private static void PingCompletedCallback(object sender, PingCompletedEventArgs e)
	{
		// Cancellation or error sets the message first; DisplayReply then overwrites it only when
		// a reply is present.
		if (e.Cancelled)
		{
			m_PingMessage = Application.Current.TryFindResource("Status_PingCanceled") as string ?? "Ping canceled.";
		}
		if (e.Error != null)
		{
			string errorFormat = Application.Current.TryFindResource("Status_PingFailedToReachHost") as string ?? "Ping failed to reach host.\n{0}";
			m_PingMessage = string.Format(errorFormat, e.Error.InnerException.Message);
		}
		DisplayReply(e.Reply);
		m_This.PingDone();
	}

	/// <summary>
	/// /What is the result of the operation
	/// </summary>
	public static void DisplayReply(PingReply reply)
	{
		// A null reply leaves m_PingMessage as it is.
		if (reply == null)
		{
			return;
		}
		Console.WriteLine("ping status: {0}", reply.Status);
		if (reply.Status == IPStatus.Success)
		{
			string addressLabel = Application.Current.TryFindResource("Network_Address") as string ?? "Address:";
			string roundTripLabel = Application.Current.TryFindResource("Network_RoundtripTime") as string ?? "RoundTrip time:";
			string ttlLabel = Application.Current.TryFindResource("Network_TimeToLive") as string ?? "Time to live:";
			// Example result: "Address: <address> RoundTrip time: 15 Time to live: 64"; the TTL
			// part is added only when the reply carries options.
			m_PingMessage = addressLabel + " " + reply.Address.ToString();
			m_PingMessage = m_PingMessage + " " + roundTripLabel + " " + reply.RoundtripTime.ToString();
			if (reply.Options != null)
			{
				m_PingMessage = m_PingMessage + " " + ttlLabel + " " + reply.Options.Ttl.ToString();
			}
		}
		else
		{
			string pingLabel = Application.Current.TryFindResource("Network_Ping") as string ?? "Ping";
			// Example: a timed-out echo gives "Ping TimedOut".
			m_PingMessage = pingLabel + " " + reply.Status.ToString();
		}
	}
}
