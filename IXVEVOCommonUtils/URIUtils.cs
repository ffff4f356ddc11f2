/*
 * Matches incoming request URIs against the service's base address and pulls named segments out of
 * the match. The base address is rebuilt on every call through PathUtils, which reads the config
 * and registry each time. IsUriValid produces the UriTemplateMatch that the other helpers read.
 */
using System.Collections.Specialized;
using System;
using System.ServiceModel;

namespace IXVEVO.Common.Utils
{
    public class URIUtils
    {
        /// <summary>
        /// This function checks whether uri pattern for incoming request is valid.
        /// </summary>
        public static UriTemplateMatch IsUriValid(Uri uri)
        {
            string Port = PathUtils.GetAssignedPort();
            Uri baseUri = new Uri(PathUtils.GetExpandedPath(ConfigInfo.BASE_ADDRESS).Replace("$PORT$", Port));
            UriTemplate uriTemplate = new UriTemplate(@"{guid}/{type}/*");
            // UriTemplate.Match returns null when the URI is not under the base address or lacks
            // two leading segments. For example, base/1234/Get/doc matches with guid 1234 and type
            // Get.
            return uriTemplate.Match(baseUri, uri);
        }

        /// <summary>
        /// This function returns device guid from match template. 
        /// </summary>
        public static string GetDeviceGuid(UriTemplateMatch templateMatch)
        {
            // Throws NullReferenceException when given the null result of a failed match.
            NameValueCollection boundCollection =  templateMatch.BoundVariables;
            return boundCollection["guid"];
        }
        
        public static string GetDeviceGuid(Uri uri)
        {
            Uri baseUri = new Uri(PathUtils.GetExpandedPath(ConfigInfo.BASE_ADDRESS));
            UriTemplate uriTemplate = new UriTemplate(@"{guid}/*");
            // This template needs only one leading segment, so any URI with at least one segment
            // after the base yields its guid. A non-matching URI makes the next lookup throw.
            UriTemplateMatch templateMatch = uriTemplate.Match(baseUri, uri);

            NameValueCollection boundCollection = templateMatch.BoundVariables;
            return boundCollection["guid"];
        }

        /// <summary>
        /// This function returns the uri requested. Eg: "Get/doc/iFaxStatusConfig"
        /// </summary>
        public static string GetRequestedUri(UriTemplateMatch templateMatch)
        {
            NameValueCollection boundCollection = templateMatch.BoundVariables;
            // The path after the type segment is the template's wildcard part.
            return "/" + boundCollection["type"] + "/" + string.Join("/", templateMatch.WildcardPathSegments);
        }

        /// <summary>
        /// This function returns the complete uri requested. Eg: "http://localhost:1145/Get/doc/iFaxStatusConfig"
        /// </summary>
        public static Uri GetBaseUri(UriTemplateMatch templateMatch)
        {
            return templateMatch.BaseUri;
        }
    }
}
