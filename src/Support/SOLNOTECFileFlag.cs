/*
 * A flag that is set while a file exists. Start checks at once and then every second, raising
 * onChanged whenever the file appears or disappears.
 */
using System;
using System.IO;
using System.Threading;


namespace SOLNOTEC.Support
	{
	//---------------------------------------------------------------------------
	public class SOLNOTECFileFlag : IDisposable
		{
		public Action<string, Exception>	onException;
		public Action<bool>					onChanged;

		readonly string		path;
		bool				seen;
		Timer				timer;


		//-----------------------------------------------------------------------
		public SOLNOTECFileFlag(string folder, string name)
			{
			path = Path.Combine(folder, name);
			}


		public bool		isSet => File.Exists(path);


		//-----------------------------------------------------------------------
		public void Start()
			{
			timer = new Timer(check, null, 0, 1000);
			}


		//-----------------------------------------------------------------------
		public void Dispose()
			{
			timer?.Dispose();
			}


		//-----------------------------------------------------------------------
		void check(object state)
			{
			try
				{
				bool	set = isSet;

				if (set == seen)
					return;

				seen = set;
				onChanged?.Invoke(set);
				}
			catch (Exception e)
				{
				onException?.Invoke("SOLNOTECFileFlag " + path, e);
				}
			}
		}
	}
