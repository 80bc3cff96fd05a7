/*
 * Request bodies for the invoicing service: sign-in credentials with a fixed password grant, and a
 * paged invoice search filter that renders itself as query-string pairs. The filter's constructor
 * defaults and the checks in ToUrlParams are paired, so only values that differ from the defaults
 * reach the URL.
 */
using Newtonsoft.Json;
using System;

namespace FatturaArubaLogic.Models
{
    /// <summary>
    /// Both constructors set grant_type to "password"; the parameterless one leaves username and
    /// password null until assigned.
    /// </summary>
    public class SigninParams
    {
        public SigninParams()
        {
            grant_type = "password";
        }
        public SigninParams(string username, string password)
        {
            this.username = username;
            this.password = password;
            grant_type = "password";
        }
        public string grant_type { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    public class FindByUsernameRequest
    {
        public FindByUsernameRequest()
        {
            page = 0;
            size = 10;
        }
        public int page { get; set; }
        public int size { get; set; }
        /// <summary>
        /// An unset DateTime equals DateTime.MinValue, which ToUrlParams reads as no date bound.
        /// </summary>
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public string countrySender { get; set; }
        public string vatcodeSender { get; set; }
        public string fiscalcodeSender { get; set; }
        public string countryReceiver { get; set; }
        public string vatcodeReceiver { get; set; }
        public string fiscalcodeReceiver { get; set; }

        /// <summary>
        /// Appends "&amp;name=value" for each non-default field in declaration order, so a
        /// non-empty result always begins with "&amp;" and an all-default filter gives an empty
        /// string. For example page 1, size 20 and countrySender "IT" yield
        /// "&amp;page=1&amp;size=20&amp;countrySender=IT". Changing a constructor default without
        /// its matching check here adds or drops parameters.
        /// </summary>
        public string ToUrlParams()
        {
            string res = string.Empty;
            if (this.page != 0) res += string.Format("&page={0}", this.page.ToString());
            if (this.size != 10) res += string.Format("&size={0}", this.size.ToString());
            // Dates are sent date-only as yyyy-MM-dd through UrlEncode, while the string filters
            // below are appended as they stand.
            if (this.startDate != DateTime.MinValue) res += string.Format("&startDate={0}", System.Web.HttpUtility.UrlEncode(this.startDate.ToString("yyyy-MM-dd")));
            if (this.endDate != DateTime.MinValue) res += string.Format("&endDate={0}", System.Web.HttpUtility.UrlEncode(this.endDate.ToString("yyyy-MM-dd")));
            if (!string.IsNullOrEmpty(this.countrySender)) res += string.Format("&countrySender={0}", this.countrySender);
            if (!string.IsNullOrEmpty(this.vatcodeSender)) res += string.Format("&vatcodeSender={0}", this.vatcodeSender);
            if (!string.IsNullOrEmpty(this.fiscalcodeSender)) res += string.Format("&fiscalcodeSender={0}", this.fiscalcodeSender);
            if (!string.IsNullOrEmpty(this.countryReceiver)) res += string.Format("&countryReceiver={0}", this.countryReceiver);
            if (!string.IsNullOrEmpty(this.vatcodeReceiver)) res += string.Format("&vatcodeReceiver={0}", this.vatcodeReceiver);
            if (!string.IsNullOrEmpty(this.fiscalcodeReceiver)) res += string.Format("&fiscalcodeReceiver={0}", this.fiscalcodeReceiver);
            return res;
        }
    }
    
}
