using Newtonsoft.Json;

namespace BriraBex.Command
{
    public abstract class JsonExtensions
    {
        /// <summary>
        /// transform the object fields wich are non-null as query filter to be appended to an url.
        /// </summary>
        public string ToTextFilter() { return ToFilter(); }
        public string ToExactFilter() { return ToFilter(true); }

        /// <summary>
        /// Every public property with a non-null value is appended, so unset nullable fields never
        /// filter. With only ID=4 set the result is "?&amp;filter[ID]=4"; the '&amp;' right after
        /// '?' gives an empty first pair. Values are URL-encoded and then inserted with
        /// string.Format.
        /// </summary>
        private string ToFilter(bool exact = false)
        {
            string filtertype = exact ? "exact" : "filter";
            string urlFilter = "?";
            foreach (var prop in GetType().GetProperties())
                if (prop.GetValue(this, null) != null)
                    urlFilter += string.Format("&{0}[{1}]={2}", filtertype, prop.Name, System.Uri.EscapeDataString(prop.GetValue(this, null).ToString()));
            return urlFilter;
        }


        /// <summary>
        /// to polulate a post data
        /// </summary>
        public string ToJSON()
        {
            // Serializes every public property, including nulls, using Newtonsoft defaults.
            return JsonConvert.SerializeObject(this);
        }
    }
}
