/*
 * Static helpers that prepare values for email templates: a URL with a Username query parameter,
 * the Domain value from a JSON settings string, a URL-encoded logo img tag, and a '#RRGGBB' string
 * from a comma-separated colour. The methods share no state.
 */
using System;
using System.Drawing;
using System.ServiceModel;
using System.Web;
using Newtonsoft.Json;
using Telsarel.Communication.Hosting;
using System.Linq;

namespace Telsarel.Fortress.Libraries.Common
{
    public static class EmailTemplateHelper
    {
        #region BuildAppUrl
        public static string GetUsernameAppUrl(string appUrl, string username)
        {
            return string.Format("{0}?Username={1}", appUrl, username);
        }
        #endregion

        #region GetAppUrl
        public static string GetAppUrl(string beSettings)
        {
            // beSettings must be a JSON object, and if it has no Domain property the dynamic
            // member lookup throws.
            dynamic dyn = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(beSettings);
            return $"{dyn.Domain}";
        }
        #endregion

        #region BuildAppHeaderLogoImageTag
        public static string BuildAppHeaderLogoImageTag(string baseImageUrl)
        {
            string imageTag = string.Format("<img id=\"appHeaderLogo\" height=\"40\" src='{0}/logo1.bin'>", baseImageUrl);
            // The whole tag is URL-encoded, not just its src, so spaces become '+' and quotes and
            // angle brackets become percent escapes.
            return HttpUtility.UrlEncode(imageTag);
        }
        #endregion
        #region GetHexFromRgb

		public static string GetHexFromRgb(string color)
		{
			try
			{
				var iTimeSplit = color.Split(',').ToList();

				// Missing parts are padded with "0", and TryParse also leaves 0 for any part that
				// fails to parse, so "255,128" gives "#FF8000".
				while (iTimeSplit.Count < 3)
					iTimeSplit.Add("0");

				int.TryParse(iTimeSplit[0], out int red);
				int.TryParse(iTimeSplit[1], out int blue);
				int.TryParse(iTimeSplit[2], out int green);

				// Only values above 255 are clamped. A negative part makes FromArgb throw, and the
				// catch below turns that into a FaultException, so "300,0,0" gives "#FF0000" but
				// "-1,0,0" faults.
				if (red > 255)
					red = 255;
				if (green > 255)
					green = 255;
				if (blue > 255)
					blue = 255;

				Color c = Color.FromArgb(red, blue, green);

				return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
			}
			catch (Exception exception)
			{
				throw new FaultException<ServiceFault>(new ServiceFault
				{
					Message = exception.Message,
					StackTrace = exception.StackTrace,
					TargetSite = exception.TargetSite.ToString()
				}, new FaultReason(exception.Message));
			}
		}
		#endregion
    }
}
