/*
 * Builds the login form and stores its values as Key=Value lines in Login.DAT in the application
 * directory. GetElements first calls LoadData, which resets every value to its default and reads
 * the file. It then creates edit rows seeded from those values and keeps references to them.
 * SaveData reads those rows back, hashes a newly typed password and rewrites the file, so it needs
 * GetElements to have run first. The read-only properties, CanLogin and ActivateFirstElement work
 * from the values of the last load or save, not the live text in the rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Lists
{
	public class LoginGroupedList : EditGroupedList
	{
		/// <summary>
		/// Appended directly to IO.ApplicationDirectory by both LoadData and SaveData.
		/// </summary>
		string fileName = "Login.DAT";


		/// <summary>
		/// When false, a hash found in the file is not adopted, so a password has to be typed.
		/// </summary>
		bool useSavedPassword;
		/// <summary>
		/// True when the file's PasswordHash line is not empty; it seeds the save-password switch.
		/// </summary>
		bool hasSavedPassword;

		string hostName;
		int port;
		bool ssl;
		bool sslAcceptAllCertificates;
		string userName;
		/// <summary>
		/// Hash of the password typed at the last SaveData; it is empty when the field was left
		/// blank.
		/// </summary>
		string passwordHash;

		/// <summary>
		/// Hash read from the file, kept only when useSavedPassword is true.
		/// </summary>
		string previousPasswordHash;


		LabelWithTextEditElement hostNameElement;
		LabelWithTextEditElement portElement;
		LabelWithSwitchElement   sslElement;
		LabelWithSwitchElement   sslAcceptAllCertificatesElement;
		LabelWithTextEditElement userNameElement;
		LabelWithTextEditElement passwordElement;
		LabelWithSwitchElement   savePasswordElement;


		public LoginGroupedList ( bool useSavedPassword )
		{
			PullToRefresh = false;

			this.useSavedPassword = useSavedPassword;
		}


		public string HostName
		{
			get
			{
				return hostName;
			}
		}


		public int Port
		{
			get
			{
				return port;
			}
		}


		public bool Ssl
		{
			get
			{
				return ssl;
			}
		}


		public bool SslAcceptCallCertificates
		{
			get
			{
				return sslAcceptAllCertificates;
			}
		}


		public string UserName
		{
			get
			{
				return userName;
			}
		}


		/// <summary>
		/// Prefers the newly typed hash. Example: the file holds PasswordHash=abc, useSavedPassword
		/// is true and the field is left blank, so passwordHash is "" and "abc" is returned.
		/// </summary>
		public string PasswordHash
		{
			get
			{
				if ( passwordHash.Length > 0 )
				{
					return passwordHash;
				}

				return previousPasswordHash;
			}
		}


		/// <summary>
		/// Defaults are set before reading, so a missing file or missing lines leave host "", port
		/// 4006 and both SSL switches off.
		/// </summary>
		void LoadData ( )
		{
			hostName = "";
			port = 4006;
			ssl = false;
			sslAcceptAllCertificates = false;
			userName = "";

			previousPasswordHash = "";
			passwordHash = "";

			if ( System.IO.File.Exists ( IO.ApplicationDirectory + this.fileName ) )
			{
                using ( System.IO.StreamReader sr = new System.IO.StreamReader ( IO.ApplicationDirectory + this.fileName ) )
				{
					string line = sr.ReadLine ( );

					while ( line != null )
					{
						line = line.Trim ( );

						// Lines without '=' are skipped, and the split is at the first '=', so
						// values may contain '='.
						int index = line.IndexOf ( '=' );

						if ( index != -1 )
						{
							// A bad value such as Port=abc is ignored and the default stays. Tags
							// are case-sensitive, unknown tags are ignored, and a repeated tag
							// keeps its last value.
							try
							{
								string tag = line.Substring ( 0, index ).Trim ( );
								string value = line.Substring ( index + 1 ).Trim ( );

								if ( tag == "Hostname" )
								{
									this.hostName = value;
								}

								if ( tag == "Port" )
								{
									this.port = Convert.ToInt32 ( value );
								}

								if ( tag == "Ssl" )
								{
									// Only "1" means true; any other text is false.
									this.ssl = value == "1";
								}

								if ( tag == "SslAcceptAllCertificates" )
								{
									this.sslAcceptAllCertificates = value == "1";
								}

								if ( tag == "UserName" )
								{
									this.userName = value;
								}

								if ( tag == "PasswordHash" )
								{
									if ( useSavedPassword )
									{
										this.previousPasswordHash = value;
									}

									hasSavedPassword = value.Length > 0;
								}
							}
							catch
							{
							}
						}

						line = sr.ReadLine ( );
					}
				}
			}
		}


		/// <summary>
		/// Reads the row references created by GetElements.
		/// </summary>
		public void SaveData ( )
		{
			this.hostName = Text.Trim ( hostNameElement.TextEditText );
			// If the port text is not a number, the previous port is kept.
			try { this.port = Convert.ToInt32 ( Text.Trim ( portElement.TextEditText ) ); } catch {}
			this.ssl = sslElement.SwitchValue;
			this.sslAcceptAllCertificates = sslAcceptAllCertificatesElement.SwitchValue;
			this.userName = Text.Trim ( userNameElement.TextEditText );
			this.passwordHash = Text.Trim ( passwordElement.TextEditText );

			// An empty field stays empty rather than being hashed, so PasswordHash falls back to
			// the stored hash.
			if ( this.passwordHash.Length > 0 )
			{
				this.passwordHash = Global.HashPassword ( this.passwordHash );
			}

			using ( System.IO.StreamWriter sw = new System.IO.StreamWriter ( IO.ApplicationDirectory + this.fileName ) )
			{
				sw.WriteLine ( "Hostname=" + this.hostName );
				sw.WriteLine ( "Port=" + this.port );
				sw.WriteLine ( "Ssl=" + ( this.ssl ? "1" : "0" ) );
				sw.WriteLine ( "SslAcceptAllCertificates=" + ( this.sslAcceptAllCertificates ? "1" : "0" ) );
				sw.WriteLine ( "UserName=" + this.userName );

				// With the switch off, an empty PasswordHash line is written, so the next load
				// sets hasSavedPassword to false.
				if ( savePasswordElement.SwitchValue )
				{
					sw.WriteLine ( "PasswordHash=" + PasswordHash );
				}
				else
				{
					sw.WriteLine ( "PasswordHash=" );
				}
			}
		}


		protected override async Task<List <IElement>> GetElements ( )
		{
			// Every rebuild rereads the file, so text typed into the rows but not saved is
			// replaced.
			LoadData ( );

			List<IElement> elements = new List<IElement> ( );


			elements.Add ( new HeaderElement ( Localization.GetString ( "Login.Server" ) ) );

			this.hostNameElement = new LabelWithTextEditElement ( Localization.GetString ( "Login.HostName" ), hostName );
			this.hostNameElement.AlignWithText = true;
			this.hostNameElement.TextColor = Color.ForegroundGray;
            this.hostNameElement.Kind = TextEdit.Kinds.Text;
			elements.Add ( hostNameElement );


			this.portElement = new LabelWithTextEditElement ( Localization.GetString ( "Login.Port" ), port.ToString ( ) );
			this.portElement.AlignWithText = true;
			this.portElement.TextColor = Color.ForegroundGray;
            this.portElement.Kind = TextEdit.Kinds.Number;
			elements.Add ( portElement );


			this.sslElement = new LabelWithSwitchElement ( Localization.GetString ( "Login.Ssl" ), ssl );
			this.sslElement.AlignWithText = true;
			this.sslElement.TextColor = Color.ForegroundGray;
			elements.Add ( sslElement );


			elements.Add ( new HeaderElement ( "" ) );

			this.sslAcceptAllCertificatesElement = new LabelWithSwitchElement ( Localization.GetString ( "Login.SslAcceptAllCertificates" ), sslAcceptAllCertificates );
			this.sslAcceptAllCertificatesElement.AlignWithText = false;
			this.sslAcceptAllCertificatesElement.TextColor = Color.ForegroundGray;
			elements.Add ( sslAcceptAllCertificatesElement );

			elements.Add ( new LabelElement ( Localization.GetString ( "Login.SslAcceptAllCertificatesHint" ), Color.ForegroundGray, true ) { FontSize = FontSizes.Small, Clickable = false } );


			elements.Add ( new HeaderElement ( Localization.GetString ( "Login.Login" ) ) );

			this.userNameElement = new LabelWithTextEditElement ( Localization.GetString ( "Login.UserName" ), userName );
			this.userNameElement.AlignWithText = true;
			this.userNameElement.TextColor = Color.ForegroundGray;
            this.userNameElement.Kind = TextEdit.Kinds.Email;
			elements.Add ( userNameElement );


			// passwordHash is always "" after LoadData, so the field starts empty; the placeholder
			// signals a stored hash instead.
			this.passwordElement = new LabelWithTextEditElement ( Localization.GetString ( "Login.Password" ), passwordHash );
			this.passwordElement.AlignWithText = true;
			this.passwordElement.TextColor = Color.ForegroundGray;
			this.passwordElement.Kind = TextEdit.Kinds.Password;

			if ( Text.Trim ( previousPasswordHash ).Length > 0 )
			{
				this.passwordElement.PlaceHolderText = "*****";
			}

			elements.Add ( passwordElement );


			savePasswordElement = new LabelWithSwitchElement ( Localization.GetString ( "Save" ), false );
			savePasswordElement.AlignWithText = true;
			savePasswordElement.TextColor = Color.ForegroundGray;
			// Reflects whether the file held a hash, even when useSavedPassword is false.
			savePasswordElement.SwitchValue = hasSavedPassword;
			elements.Add ( savePasswordElement );

			return elements;
		}


		/// <summary>
		/// Uses PasswordHash, so a stored hash alone meets the password requirement.
		/// </summary>
		internal bool CanLogin
		{
			get
			{
				if ( ( Text.Trim ( HostName ).Length > 0 ) && ( Text.Trim ( UserName ).Length > 0 ) && ( Text.Trim ( PasswordHash ).Length > 0 ) )
				{
					return true;
				}

				return false;
			}
		}


		/// <summary>
		/// Clearing both hashes makes PasswordHash empty, so CanLogin is false until a new password
		/// is saved.
		/// </summary>
		internal void RemovePassword ( )
		{
			this.passwordHash = "";
			this.previousPasswordHash = "";

			this.passwordElement.TextEditText = "";
			this.passwordElement.PlaceHolderText = "";
		}


		internal void ActivatePassword ( )
		{
			FocusElement ( this.passwordElement );
		}


		/// <summary>
		/// When login is not yet possible, focus goes to the first empty field, checked in the
		/// order host, user name, password.
		/// </summary>
		protected override void ActivateFirstElement ( )
		{
			base.ActivateFirstElement ( );

			if ( CanLogin )
			{
				return;
			}


			if ( Text.Trim ( HostName ).Length == 0 )
			{
				FocusElement ( this.hostNameElement );
				return;
			}


			if ( Text.Trim ( this.userName ).Length == 0 )
			{
				FocusElement ( this.userNameElement );
				return;
			}


			if ( Text.Trim ( this.PasswordHash ).Length == 0 )
			{
				FocusElement ( this.passwordElement );
				return;
			}
		}


		/// <summary>
		/// Drops the row references before the base class disposes.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			this.hostNameElement = null;
			this.portElement = null;
			this.sslElement = null;
			this.sslAcceptAllCertificatesElement = null;
			this.userNameElement = null;
			this.passwordElement = null;
			this.savePasswordElement = null;

			base.Dispose ( disposing );
		}
	}
}
