/*
 * Serves strings, images and cursors from the assembly's embedded resources through static
 * members. Strings and images come from two resource managers built once for the class, and a
 * missing string or image comes back as a marker text or a 1x1 bitmap instead of null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using EvteTo.CustomControls.Localization;

namespace EvteTo.CustomControls.Localization
{
	public class Resource 
	{
		static Assembly mExecutingAssembly = Assembly.GetExecutingAssembly();
		
		static ResourceManager mResources = new ResourceManager( "EvteTo.CustomControls.VMControlsStrings",
			mExecutingAssembly);

		static ResourceManager mImageResources = new ResourceManager("EvteTo.CustomControls.images",
			mExecutingAssembly);
		
		public static string GetString(string name) {
			
			string returnedString = mResources.GetString(name);

			if (returnedString == null) {
				// A missing "Title" comes back as "XXX Title not found XXX", so the gap shows on
				// screen.
				returnedString = "XXX " +name+ " not found XXX";
			} else {
				// Turns stored "\n" line breaks into the platform's line ending.
				returnedString = returnedString.Replace("\n", Environment.NewLine);
			}
			return returnedString;
		}

		public static ResourceManager GetImages() {
			return mImageResources;
		}

		public static Image GetImage(string name) {
			Image img=(Image)mImageResources.GetObject(name);

			if (img==null) {
				img=new Bitmap(1,1);
			}

			return img;
		}

		public static Cursor GetCursor(string name)
		{
			Cursor cursor = null;

			// Reads the raw manifest stream by its full name, apart from both resource managers.
			using (Stream inputStream = mExecutingAssembly.GetManifestResourceStream(name))
			{
				cursor = new Cursor(inputStream);
			}

			return cursor;
		}

		public Resource()
		{
		}
	}
}
