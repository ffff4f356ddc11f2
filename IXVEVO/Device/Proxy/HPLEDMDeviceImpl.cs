/*
 * Acts as an HTTP front for devices that are reached through a port name. A single shared service
 * instance takes each raw HTTP request in ProcessMessage, stores its Basic credentials in the
 * userName and passWord fields, and dispatches by HTTP method. Each handler matches the URL
 * against a template and takes the device id from it. It then looks up the device's USBID port
 * name, opens an HTTP request to the device through the Address and HTTPRequest types, and
 * forwards the part of the path below the id. The device's status code is copied onto the WCF
 * response by SetResponsePropertyStatusCode; GET also returns the device's XML body, while PUT,
 * POST and DELETE return status only. Get separately serves a three-section metadata document
 * describing the device.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using IXVEVO.Common.Utils;
using WIA = IXVEVO.Web.Services.Standards;
using System.Net;
using IXVEVO.Devices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using UnifiedIODotNET;
using IXVEVO.Web.Services;

namespace IXVEVO.Device.Proxy
{
    /// <summary>
    /// This is to handle all the request comes to device proxy
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, AddressFilterMode = AddressFilterMode.Any, InstanceContextMode = InstanceContextMode.Single)]
    public class HPLEDMDeviceImpl : IHPLEDMDevice, IRestfulService, global::Web.Services.Standards.IWSTranfer
    {
        /// <summary>
        /// Returns whatever the chosen handler builds, which may be null when that handler fails
        /// anywhere along its path.
        /// </summary>
        public Message ProcessMessage(Message message)
        {
            // The HTTP request property is present only when the message arrived over an HTTP
            // transport; without it the method logs and throws instead of picking a verb.
            HttpRequestMessageProperty httpRequest = message.Properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            Message responseMessage = null;

            if (httpRequest!=null)
            {
                // Mono sets Via to the endpoint's own address; the request's URL is in To.
                message.Properties.Via = message.Headers.To;
                // The one service instance serves every request: a request without credentials
                // goes on to the printer without those of the request before it.
                userName = string.Empty;
                passWord = string.Empty;
                // Only the Basic scheme is read. Any other Authorization value, or none at all,
                // leaves both credentials empty, and the device is then called with empty strings.
                string authData = httpRequest.Headers[HttpRequestHeader.Authorization];
                if (!string.IsNullOrEmpty(authData) && authData.StartsWith("basic ", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Substring(6) drops the six characters of "basic ", which were matched
                    // case-insensitively, and the rest is Base64-decoded with the platform's
                    // default code page. Malformed Base64 throws FormatException, which is not
                    // caught in this method.
                    string auth = Encoding.Default.GetString(Convert.FromBase64String(authData.Substring(6)));
                    // Splitting into at most two parts keeps any further colons in the password.
                    // Decoded text admin:a:b gives user admin and password a:b; text with no colon
                    // becomes the whole user name with an empty password.
                    string[] strings = auth.Split(new char[] { ':' }, 2);
                    userName = strings[0];
                    passWord = strings.Length > 1 ? strings[1] : string.Empty;
                }

                // The method name is compared case-sensitively, so only upper-case GET, PUT, POST
                // and DELETE reach a handler.
                switch (httpRequest.Method)
                {
                    case "GET":
                        responseMessage = ProcessHTTPGetMessage(message);
                        break;
                    case "PUT":
                        responseMessage = ProcessHTTPPutMessage(message);
                        break;
                    case "POST":
                        responseMessage = ProcessHTTPPostMessage(message);
                        break;
                    case "DELETE":
                        responseMessage = ProcessHTTPDeleteMessage(message);
                        break;
                    default:
                        // Any other verb gets an empty, unversioned message with status 405 and
                        // never touches a device.
                        responseMessage = Message.CreateMessage(MessageVersion.None, string.Empty, string.Empty);
                        HttpResponseMessageProperty httpResponse = new HttpResponseMessageProperty();
                        httpResponse.StatusCode = HttpStatusCode.MethodNotAllowed;
                        responseMessage.Properties.Add(HttpResponseMessageProperty.Name, httpResponse);
                        break;
                }
            }
            else
            {
               _logger.WriteLine("This service requires the HTTP transport", EnumLogSeverity.Error);
                throw new InvalidOperationException("This service requires the HTTP transport");
            }

            return responseMessage;
        }

        /// <summary>
        /// Returns everything after the first occurrence of deviceID in absoluteURL. For a URL
        /// ending in /g1/DevMgmt/X.xml with device id g1, the result is /DevMgmt/X.xml, which is
        /// the path then sent to the device. If the same text also appears earlier in the URL, the
        /// cut is made at that earlier place.
        /// </summary>
        private string ExtractRequestedURI(string deviceID, string absoluteURL)
        {
            string uri=string.Empty;

            int ipAddrPartOfAbsoluteURIPosition = absoluteURL.IndexOf(deviceID);

            // The length argument is the count of characters left after the id, so the substring
            // runs to the end of the URL, including any query string.
            uri= absoluteURL.Substring(ipAddrPartOfAbsoluteURIPosition + deviceID.Length, absoluteURL.Length - ipAddrPartOfAbsoluteURIPosition - deviceID.Length);

            return uri;
        }

        /// <summary>
        /// Forwards a GET to the device and returns its status and XML body. Returns null when the
        /// URL does not match, the device has no address, the request cannot be created, the device
        /// gives no response, or anything in the try block throws.
        /// </summary>
        private Message ProcessHTTPGetMessage(Message message)
        {
            Message responseMessage = null;
            HTTPResponse httpResponse = null;
            // Created once and handed to CheckGetRequestStatusCode, which sets its status code;
            // the same instance is attached to the response again at the end of this method.
            HttpResponseMessageProperty httpResponseProperty = new HttpResponseMessageProperty();

            // IsUriValid yields a template match or null. Via holds the request URL here because
            // ProcessMessage copied the To header into it.
            UriTemplateMatch templateMatchResults = URIUtils.IsUriValid(message.Properties.Via);
            _logger.WriteLine("Recieved GET for " + message.Properties.Via, EnumLogSeverity.Verbose);
            if (templateMatchResults != null)
            {
                #region Get DeviceGuid
                DeviceManager deviceManager = DeviceManager.Instance;
                string deviceGuid = URIUtils.GetDeviceGuid(templateMatchResults);
                #endregion

                string pathParameter = ExtractRequestedURI(deviceGuid, message.Properties.Via.ToString());

                string usbID = deviceManager.GetDeviceInfo(deviceGuid).USBID;

                // The null check runs inside the using statement, which in C# skips Dispose for a
                // null resource. Both the address and the request are disposed when their blocks
                // end.
                using (Address address = Address.CreateAddressFromPortName(usbID))
                {
                    if (address == null)
                    {
                        _logger.WriteLine("No Device with the given Network Address", EnumLogSeverity.Error);
                    }
                    else
                    {
                        using (HTTPRequest hTTPRequest = address.CreateHTTPRequest())
                        {
                            // A request object that cannot be created is passed over without
                            // logging, so the caller gets null.
                            if (hTTPRequest != null)
                            {
                                try
                                {
                                    hTTPRequest.SetMethod("GET");

                                    // The credentials from the current request's Authorization
                                    // header are passed on, so the device itself decides whether
                                    // the caller is allowed.
                                    hTTPRequest.SetUserName(userName);
                                    hTTPRequest.SetPassword(passWord);

                                    // A path containing Firmware (case-sensitive) is never sent to
                                    // the device. httpResponse is still null at this point, so
                                    // CheckGetRequestStatusCode answers 404 with no body.
                                    if (pathParameter.Contains("Firmware"))
                                    {
                                        responseMessage = CheckGetRequestStatusCode(message, httpResponse, httpResponseProperty);
                                    }
                                    else
                                    {
                                        // SetURI receives only the path below the device id, not
                                        // the full proxy URL.
                                        hTTPRequest.SetURI(pathParameter);
                                        _logger.WriteLine("Calling UIO for" + pathParameter, EnumLogSeverity.Verbose);

                                        // The device response is disposed as soon as its status
                                        // and body have been copied into the WCF message.
                                        using (httpResponse = hTTPRequest.GetResponse())
                                        {
                                            if (httpResponse != null)
                                            {
                                                responseMessage = CheckGetRequestStatusCode(message, httpResponse, httpResponseProperty);
                                            }
                                            else
                                            {
                                                _logger.WriteLine("UIO response is null", EnumLogSeverity.Error);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure in the block, including a device body that is
                                    // not valid UTF-8, is only logged, and responseMessage stays
                                    // null.
                                    _logger.WriteLine("Exception caught in ProcessHTTPPostMessage :" + ex.Message, EnumLogSeverity.Error);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                _logger.WriteLine("Invalid URL", EnumLogSeverity.Error);
            }

            // Only a response that was actually built gets the property; a null result goes back
            // to ProcessMessage as it is.
            if (responseMessage != null)
            {
                responseMessage.Properties[HttpResponseMessageProperty.Name] = httpResponseProperty;
            }
            return responseMessage;
        }

        /// <summary>
        /// This function takes webservice response message
        /// gets the device HTTPStatusCode converts this to wcf message for further processing
        /// </summary>
        private Message CheckGetRequestStatusCode(Message message, HTTPResponse httpResponse, HttpResponseMessageProperty responseProperties)
        {
            // Stays 0 unless either the Firmware case or a device response sets it.
            int httpStatusCode = 0;
            // Starts as an empty message with the request's version and action, and is replaced
            // only when the device body has content.
            Message msg = Message.CreateMessage(message.Version, message.Headers.Action);

            // if the URI is ...Productconfig/Firmware and if the httpResponse object is null then safely return 404
            if (message.Properties.Via.ToString().Contains("Firmware") && httpResponse == null)
            {
                httpStatusCode = 404;
            }
            // if the httpResponse object is not null then get the response from the Device.
            // and create wcf response message 
            else if (httpResponse != null)
            {
                // The status is read before the body. With a null content array, the empty message
                // is kept but the device status still applies.
                httpStatusCode = httpResponse.GetStatusCode();
                byte[] content = httpResponse.GetContentBytes();

                // convert  response contents from byte[] to string
                System.Text.Encoding decoder = new System.Text.UTF8Encoding(true, true);

                // The decoder's second true makes invalid UTF-8 throw. Its first true only
                // concerns the preamble, so GetBytes below adds no byte order mark.
                if (content != null)
                {
                    // Decoding and then re-encoding gives back the same bytes for valid UTF-8; the
                    // effect of the step is that invalid sequences throw here.
                    string webResponse = decoder.GetString(content);

                    // convert  response contents from string to byte[]
                    byte[] bodyContent = decoder.GetBytes(webResponse);

                    // An empty body keeps the body-less message, so an empty device reply returns
                    // no content.
                    if (bodyContent != null && bodyContent.Length > 0)
                    {
                        // Convert body contents from byte[] to XML Stream
                        XmlDictionaryReader bodyElement = XmlDictionaryReader.CreateTextReader(bodyContent, new XmlDictionaryReaderQuotas());

                        // create wcf response message
                        msg = Message.CreateMessage(message.Version, message.Headers.Action, bodyElement);
                    }
                }
            }

           _logger.WriteLine("Status code is " + httpStatusCode.ToString(), EnumLogSeverity.Verbose);

            // SetResponsePropertyStatusCode changes the object it is given and returns it, so the
            // caller's httpResponseProperty carries the same status.
            responseProperties = SetResponsePropertyStatusCode(httpStatusCode, responseProperties);

            if (msg != null && responseProperties != null)
            {
                msg.Properties[HttpResponseMessageProperty.Name] = responseProperties;
            }
            return msg;
        }

        /// <summary>
        /// Writes a device status onto the given property and returns that same instance. Every
        /// listed 2xx collapses to 200 OK, so a device 201 or 204 reaches the client as 200. The
        /// other listed codes map to the same number, and a code with no case, for example 418, is
        /// cast through unchanged.
        /// </summary>
        private HttpResponseMessageProperty SetResponsePropertyStatusCode(int httpStatusCode, HttpResponseMessageProperty responseProperties)
        {

            switch (httpStatusCode)
            {
                //Successful response. Defined in the HTTP protocol description, Section 10.2 of RFC 2616.

                case 200:
                case 201:
                case 202:
                case 203:
                case 204:
                    responseProperties.StatusCode = HttpStatusCode.OK;
                    break;

                //Invalid request authorization or authentication failure. Requests are rejected.
                case 401:
                    responseProperties.StatusCode = HttpStatusCode.Unauthorized;
                    break;
                //Bad request. Malformed request structure, unsupported method, missing required headers, invalid value.

                case 400:
                    responseProperties.StatusCode = HttpStatusCode.BadRequest;
                    break;
                //Device resource not present or identified by URI does not exist.

                case 404:
                    responseProperties.StatusCode = HttpStatusCode.NotFound;
                    break;
                //State or content conflict. Requests are rejected.
                case 409:
                    responseProperties.StatusCode = HttpStatusCode.Conflict;
                    break;
                //Failure because the operation or element is not allowed.
                case 403:
                    responseProperties.StatusCode = HttpStatusCode.Forbidden;
                    break;
                //Failure because the request cannot be completed because the target is no longer available at the server and this condition is likely to be permanent.
                case 410:
                    responseProperties.StatusCode = HttpStatusCode.Gone;
                    break;

                //Failure because the server (or proxy) does not support, or refuses to support, the protocol version specified in the client's packet.


                case 505:
                    responseProperties.StatusCode = HttpStatusCode.HttpVersionNotSupported;
                    break;
                //Failure due to an internal server error.

                case 500:
                    responseProperties.StatusCode = HttpStatusCode.InternalServerError;
                    break;
                //Failure because a client's request packet did not contain a required content length.

                case 411:
                    responseProperties.StatusCode = HttpStatusCode.LengthRequired;
                    break;
                //Failure because the 405 HTTP method was not allowed.

                case 405:
                    responseProperties.StatusCode = HttpStatusCode.MethodNotAllowed;
                    break;
                //Failure because the resource is not implemented.

                case 501:
                    responseProperties.StatusCode = HttpStatusCode.NotImplemented;
                    break;
                //Failure due to temporary unavailability of the resource.

                case 503:
                    responseProperties.StatusCode = HttpStatusCode.ServiceUnavailable;
                    break;
                //Failure because the unsupported media type was requested.

                case 415:
                    responseProperties.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    break;
                //Failure because the dependent operation could not be completed due to a timeout in connection with the other device transport server over the internal control plane.
                case 408:
                    responseProperties.StatusCode = HttpStatusCode.RequestTimeout;
                    break;

                #region [ Other status codes, handed on as the device gave them ]
                //Failure because slow data is not supported.
                case 402:
                //Failure because not acceptable.
                case 406:
                //Failure because the proxy authentication request is required.
                case 407:
                //Failure because the precondition was not met.
                case 412:
                //Failure because the request entity is too large.
                case 413:
                //Failure because the URI is too long.
                case 414:
                //Failure because the gateway was not received and a valid response from server.
                case 502:
                //Failure because the gateway is not alive or is not responding.
                case 504:
                default:
                    // Casting an int to HttpStatusCode accepts values that have no named member,
                    // so the number is kept as the device sent it.
                    responseProperties.StatusCode = (HttpStatusCode)httpStatusCode;
                    break;
                #endregion
            }
            return responseProperties;
        }

        /// <summary>
        /// This function takes webservice response message
        /// gets the device HTTPStatusCode converts this to wcf message for further processing
        /// </summary>
        private Message CheckPutRequestStatusCode(Message message, HTTPResponse httpResponse, HttpResponseMessageProperty responseProperties)
        {
            int httpStatusCode = 0;
            Message msg = Message.CreateMessage(message.Version, message.Headers.Action);

            // if the URI is ...Productconfig/Firmware and if the httpResponse object is null then safely return 404
            if (message.Properties.Via.ToString().Contains("Firmware") && httpResponse == null)
            {
                httpStatusCode = 404;
            }
            // if the httpResponse object is not null then get the status code from the Device.
            else if (httpResponse != null)
            {
                httpStatusCode = httpResponse.GetStatusCode();
            }

           _logger.WriteLine("Status code is " + httpStatusCode.ToString(), EnumLogSeverity.Verbose);

            responseProperties = SetResponsePropertyStatusCode(httpStatusCode, responseProperties);

            if (msg != null && responseProperties != null)
            {
                msg.Properties[HttpResponseMessageProperty.Name] = responseProperties;
            }
            return msg;
        }

        /// <summary>
        /// Forwards the incoming message as the XML body of a PUT to the device and returns only
        /// the device status. It returns null in the same failure cases as the GET handler.
        /// </summary>
        private Message ProcessHTTPPutMessage(Message message)
        {
            StringWriter stringWriter = new StringWriter();

            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

            // WriteMessage serializes the incoming message into the string writer. This runs
            // before the URL check, so the message is consumed even when the URL is then rejected.
            message.WriteMessage(xmlTextWriter);

            xmlTextWriter.Flush();

            // The writer is flushed before it is closed so that all the text reaches stringWriter,
            // which is read below.
            xmlTextWriter.Close();

            Message responseMessage = null;
            HTTPResponse httpResponse = null;
            _logger.WriteLine("Received Put for " + message.Properties.Via, EnumLogSeverity.Verbose);
            UriTemplateMatch templateMatchResults = URIUtils.IsUriValid(message.Properties.Via);

            HttpResponseMessageProperty httpResponseProperty = new HttpResponseMessageProperty();

            if (templateMatchResults != null)
            {
                #region Get DeviceGuid
                DeviceManager deviceManager = DeviceManager.Instance;

                string data = stringWriter.ToString();
                // A trailing newline is added to the PUT body only; POST sends its text unchanged.
                data += "\n";

                string deviceGuid = URIUtils.GetDeviceGuid(templateMatchResults);

                string pathParameter = ExtractRequestedURI(deviceGuid, message.Properties.Via.ToString());
 
                string usbID = deviceManager.GetDeviceInfo(deviceGuid).USBID;

                #endregion

                using (Address address = Address.CreateAddressFromPortName(usbID))
                {
                    if (address == null)
                    {
                        _logger.WriteLine("No Device with the given Network Address", EnumLogSeverity.Error);
                    }
                    else
                    {
                        using (HTTPRequest hTTPRequest = address.CreateHTTPRequest())
                        {
                            if (hTTPRequest != null)
                            {
                                // The content is set empty first and then replaced by data, after
                                // the content type text/xml and the method have been set.
                                hTTPRequest.SetContent("");
                                hTTPRequest.SetContentType("text/xml");
                                hTTPRequest.SetMethod("PUT");
                                hTTPRequest.SetContent(data);

                                try
                                {
                                    hTTPRequest.SetUserName(userName);
                                    hTTPRequest.SetPassword(passWord);

                                    // As with GET, Firmware paths are answered locally with 404,
                                    // and the body is not sent.
                                    if (pathParameter.Contains("Firmware"))
                                    {
                                        responseMessage = CheckPutRequestStatusCode(message, httpResponse, httpResponseProperty);
                                    }
                                    else
                                    {
                                        hTTPRequest.SetURI(pathParameter);
                                        _logger.WriteLine("Put Contents below" + data, EnumLogSeverity.Verbose);
                                        using (httpResponse = hTTPRequest.GetResponse())
                                        {
                                            if (httpResponse != null)
                                            {
                                                responseMessage = CheckPutRequestStatusCode(message, httpResponse, httpResponseProperty);
                                            }
                                            else
                                            {
                                                _logger.WriteLine("Put Contents below" + data, EnumLogSeverity.Error);
                                                _logger.WriteLine("UIO returned NULL", EnumLogSeverity.Error);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.WriteLine("Exception caught while processing Put request in ProcessHTTPPutMessage method()" + ex.Message, EnumLogSeverity.Error);
                                }
                            }
                        }
                    }
                }
            }
            return responseMessage;
        }

        /// <summary>
        /// Works like the PUT handler, but without the Firmware exception and without the added
        /// newline. The status comes through CheckPutRequestStatusCode, so any body the device
        /// returns is dropped.
        /// </summary>
        private Message ProcessHTTPPostMessage(Message message)
        {
            StringWriter stringWriter = new StringWriter();

            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

            message.WriteMessage(xmlTextWriter);

            xmlTextWriter.Flush();

            xmlTextWriter.Close();
            Message responseMessage = null;
            _logger.WriteLine("Received Post request for " + message.Properties.Via, EnumLogSeverity.Verbose);
            UriTemplateMatch templateMatchResults = URIUtils.IsUriValid(message.Properties.Via);
            HttpResponseMessageProperty httpResponseProperty = new HttpResponseMessageProperty();
            if (templateMatchResults != null)
            {
                #region Get DeviceGuid
                DeviceManager deviceManager = DeviceManager.Instance;

                string data = stringWriter.ToString();

                string deviceGuid = URIUtils.GetDeviceGuid(templateMatchResults);

                string pathParameter = ExtractRequestedURI(deviceGuid, message.Properties.Via.ToString());

                string usbID = deviceManager.GetDeviceInfo(deviceGuid).USBID; 
                #endregion


                using (Address address = Address.CreateAddressFromPortName(usbID))
                {
                    if (address == null)
                    {
                        _logger.WriteLine("No Device with the given Network Address", EnumLogSeverity.Error);
                    }
                    else
                    {
                        using (HTTPRequest hTTPRequest = address.CreateHTTPRequest())
                        {
                            if (hTTPRequest != null)
                            {
                                hTTPRequest.SetContent("");
                                hTTPRequest.SetContentType("text/xml");
                                hTTPRequest.SetMethod("POST");
                                hTTPRequest.SetContent(data);
 

                                try
                                {
                                    hTTPRequest.SetUserName(userName);
                                    hTTPRequest.SetPassword(passWord);
                                    hTTPRequest.SetURI(pathParameter);

                                    using (HTTPResponse httpResponse = hTTPRequest.GetResponse())
                                    {
                                        if (httpResponse != null)
                                        {
                                            // POST replies reuse the PUT status check, giving
                                            // status only.
                                            responseMessage = CheckPutRequestStatusCode(message, httpResponse, httpResponseProperty);
                                        }
                                        else
                                        {
                                            _logger.WriteLine("Post Contents below" + data, EnumLogSeverity.Error);
                                            _logger.WriteLine("UIO returned NULL", EnumLogSeverity.Error);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {

                                    _logger.WriteLine("Exception caught in ProcessHTTPPostMessage :" + ex.Message, EnumLogSeverity.Error);
                                }


                            }
                        }
                    }
                }
            }

            return responseMessage;
        }


        /// <summary>
        /// Sends a DELETE with empty content and no content type to the device path and returns
        /// only the device status.
        /// </summary>
        private Message ProcessHTTPDeleteMessage(Message message)
        {
            Message responseMessage = null;
            _logger.WriteLine("Received Delete request for " + message.Properties.Via, EnumLogSeverity.Verbose);
            UriTemplateMatch templateMatchResults = URIUtils.IsUriValid(message.Properties.Via);
            HttpResponseMessageProperty httpResponseProperty = new HttpResponseMessageProperty();

            if (templateMatchResults != null)
            {
                #region Get DeviceGuid
                DeviceManager deviceManager = DeviceManager.Instance;

                string deviceGuid = URIUtils.GetDeviceGuid(templateMatchResults);

                string pathParameter = ExtractRequestedURI(deviceGuid, message.Properties.Via.ToString());

                string usbID = deviceManager.GetDeviceInfo(deviceGuid).USBID;
                #endregion

                using (Address address = Address.CreateAddressFromPortName(usbID))
                {
                    if (address == null)
                    {
                        _logger.WriteLine("No Device with the given Network Address", EnumLogSeverity.Error);
                    }
                    else
                    {
                        using (HTTPRequest hTTPRequest = address.CreateHTTPRequest())
                        {
                            // As in the other handlers, a request that cannot be created gives a
                            // null response without a log entry.
                            if (hTTPRequest != null)
                            {
                                hTTPRequest.SetContent("");
                                hTTPRequest.SetMethod("DELETE");

                                try
                                {
                                    hTTPRequest.SetUserName(userName);
                                    hTTPRequest.SetPassword(passWord);
                                    hTTPRequest.SetURI(pathParameter);

                                    using (HTTPResponse httpResponse = hTTPRequest.GetResponse())
                                    {
                                        if (httpResponse != null)
                                        {
                                            responseMessage = CheckPutRequestStatusCode(message, httpResponse, httpResponseProperty);
                                        }
                                        else
                                        {
                                            _logger.WriteLine("UIO returned NULL", EnumLogSeverity.Error);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {

                                    _logger.WriteLine("Exception caught in ProcessHTTPPostMessage :" + ex.Message, EnumLogSeverity.Error);
                                }


                            }
                        }
                    }
                }
            }
            return responseMessage;
        }

        #region IWSTranfer Members

        /// <summary>
        /// HTTP Get method . This will be called when the Get Request send with /ipprintrinterservice URI
        /// This method Returns the Device PDT information
        /// </summary>
        public global::Web.Services.Standards.GetResponse Get()
        {
            global::Web.Services.Standards.GetResponse response = new global::Web.Services.Standards.GetResponse();
            // The device id comes from the To header of the current operation, so this runs only
            // inside a WCF operation call; the serialized metadata becomes the response body.
            response.Matadata = GetDeviceProfileTicket(OperationContext.Current.IncomingMessageHeaders.To);
            return response;
        }

        // Member variables
        private Logger _logger = DeviceProxyServiceImpl.GetLogger();

        /// <summary>
        /// Used by GetDeviceProfileTicket to look up the device for the metadata; the HTTP handlers
        /// fetch the manager instance themselves.
        /// </summary>
        private Web.Services.DeviceManager _deviceManager = Web.Services.DeviceManager.Instance;

        /// <summary>
        /// This function serializse the device information to xml
        /// </summary>
        /// <param name="CurrentDevice">Uri of the requested device</param>
        /// <returns>XmlElement</returns>
        private XmlElement GetDeviceProfileTicket(Uri CurrentDevice)
        {
            // Resolves the device from the URI, builds the three-section metadata, and serializes
            // it with the mex prefix.
            string deviceGuid = URIUtils.GetDeviceGuid(CurrentDevice);
            DeviceInfo deviceInfo = _deviceManager.GetDeviceInfo(deviceGuid);

            XmlSerializerNamespaces xmlSerializerNamespace = GetMEXxmlSerializerNamespace();

            WIA.Metadata Matadata = GetDeviceMetadata(deviceInfo,deviceGuid);

            return XMLUtil.Serialize(Matadata, xmlSerializerNamespace);
        }

        public WIA.Metadata GetDeviceMetadata(DeviceInfo deviceInfo, string deviceId)
        {
            WIA.Metadata metadata = new WIA.Metadata();
            metadata.MetadataSection = GetMetadataSectionList(deviceInfo,deviceId);

            return metadata;
        }

        public WIA.MetadataSection[] GetMetadataSectionList(DeviceInfo device, string deviceId)
        {
            // The order is fixed: section 0 describes this device, section 1 its model, and
            // section 2 the hosted-service relationship.
            WIA.MetadataSection[] matadataSectionArray = new WIA.MetadataSection[3];

            matadataSectionArray[0] = GetThisDeviceMetadata(device);

            matadataSectionArray[1] = GetThisModelMetadata(device);

            matadataSectionArray[2] = GetHostedServiceMetadata(deviceId);

            return matadataSectionArray;
        }

        /// <summary>
        /// The relationship section wraps one hosted-service element. That element is serialized
        /// first and stored in Any so it nests inside the serialized relationship.
        /// </summary>
        private WIA.MetadataSection GetHostedServiceMetadata(string deviceId)
        {
            WIA.MetadataSection metadataSection = new WIA.MetadataSection();
            metadataSection.Dialect = "http://schemas.xmlsoap.org/ws/2006/02/devprof/Relationship";
            WIA.Relationship hostedServices = new WIA.Relationship();
            hostedServices.Type = "http://schemas.xmlsoap.org/ws/2006/02/devprof/host";
            hostedServices.Any = new XmlElement[1];
            hostedServices.Any[0] = GetHostedServices(deviceId);

            XmlSerializerNamespaces xmlSerializerNamespace = GetWSDPxmlSerializerNamespace();
            metadataSection.Item = XMLUtil.Serialize(hostedServices, xmlSerializerNamespace);
            return metadataSection;
        }

        private XmlElement GetHostedServices(string deviceId)
        {
            WIA.HostedServiceType hostedServiceType = new WIA.HostedServiceType();
            WIA.EndpointReferenceType[] endpointReferenceType = new WIA.EndpointReferenceType[1];
            endpointReferenceType[0] = new WIA.EndpointReferenceType();
            endpointReferenceType[0].Address = new WIA.AttributedURI();

            // The endpoint address is the expanded base address followed by the device id and the
            // discovery-tree path; with base B and id g1 it reads B/g1/DevMgmt/DiscoveryTree.xml.
            endpointReferenceType[0].Address.Value = PathUtils.GetExpandedPath(ConfigInfo.BASE_ADDRESS) + "/" + deviceId + "/DevMgmt/DiscoveryTree.xml";
            hostedServiceType.EndpointReference = endpointReferenceType;

            hostedServiceType.ServiceId = "http://www.hp.com/schemas/imaging/con/ledm/discoverytree/2007/07/01";

            XmlSerializerNamespaces xmlSerializerNamespace = GetWSDPxmlSerializerNamespace();
            // The hosted-service element carries endpoint references, so the addressing prefix is
            // added to this serialization's namespace set. Each call gets a new set, so other
            // serializations are unaffected.
            xmlSerializerNamespace.Add("wsa", "http://schemas.xmlsoap.org/ws/2004/08/addressing");

            return XMLUtil.Serialize(hostedServiceType, xmlSerializerNamespace);
        }

        /// <summary>
        /// Each namespace helper returns a new set, so a caller can add prefixes without changing
        /// another caller's set.
        /// </summary>
        private static XmlSerializerNamespaces GetWSDPxmlSerializerNamespace()
        {
            XmlSerializerNamespaces xmlSerializerNamespace = new XmlSerializerNamespaces();
            xmlSerializerNamespace.Add("wsdp", "http://schemas.xmlsoap.org/ws/2006/02/devprof");
            return xmlSerializerNamespace;
        }

        private static XmlSerializerNamespaces GetMEXxmlSerializerNamespace()
        {
            XmlSerializerNamespaces xmlSerializerNamespace = new XmlSerializerNamespaces();
            xmlSerializerNamespace.Add("mex", "http://schemas.xmlsoap.org/ws/2004/09/mex");
            return xmlSerializerNamespace;
        }

        private static XmlSerializerNamespaces GetAddressingxmlSerializerNamespace()
        {
            XmlSerializerNamespaces xmlSerializerNamespace = new XmlSerializerNamespaces();
            xmlSerializerNamespace.Add("wsa", "http://schemas.xmlsoap.org/ws/2004/08/addressing");
            return xmlSerializerNamespace;
        }

        private WIA.MetadataSection GetThisModelMetadata(DeviceInfo device)
        {
            WIA.MetadataSection metadataSection = new WIA.MetadataSection();
            metadataSection.Dialect = "http://schemas.xmlsoap.org/ws/2006/02/devprof/ThisModel";

            XmlSerializerNamespaces xmlSerializerNamespace = GetWSDPxmlSerializerNamespace();
            metadataSection.Item = XMLUtil.Serialize(GetThisModelInfo(device), xmlSerializerNamespace);
            return metadataSection;

        }

        private WIA.MetadataSection GetThisDeviceMetadata(DeviceInfo device)
        {
            WIA.MetadataSection metadataSection = new WIA.MetadataSection();
            metadataSection.Dialect = "http://schemas.xmlsoap.org/ws/2006/02/devprof/ThisDevice";

            XmlSerializerNamespaces xmlSerializerNamespace = GetWSDPxmlSerializerNamespace();
            metadataSection.Item = XMLUtil.Serialize(GetThisDeviceInfo(device), xmlSerializerNamespace);
            return metadataSection;
            
        }

        private WIA.ThisDeviceType GetThisDeviceInfo(DeviceInfo device)
        {
            WIA.ThisDeviceType thisDeviceType = new WIA.ThisDeviceType();

            // Only the firmware version and serial number are filled; all other fields keep their
            // defaults.
            thisDeviceType.FirmwareVersion = device.FirmwareVersion;
            thisDeviceType.SerialNumber = device.SerialNumber;
            return thisDeviceType;
        }

        private WIA.ThisModelType GetThisModelInfo(DeviceInfo device)
        {
            WIA.ThisModelType thisModelType = new WIA.ThisModelType();
            thisModelType.ManufacturerUrl = "http://www.hp.com";
            thisModelType.ModelNumber = GetModelNumber(device);
            thisModelType.ModelUrl = GetModelUrl(device);
            return thisModelType;
        }

        /// <summary>
        /// Builds the model URL from the model number. For a last word of CP1525nw, GetType yields
        /// cp and GetNumber yields 1525, which fill the two placeholders in that order.
        /// </summary>
        private string GetModelUrl(DeviceInfo device)
        {
            string modelUrl="http://www.hp.com/support/lj{0}{1}series/";

            string modelNumber=GetModelNumber(device);

            string type=GetType(modelNumber);

            string number=GetNumber(modelNumber);

            modelUrl = string.Format(modelUrl, type, number);

            return modelUrl;
        }

        /// <summary>
        /// Keeps, in order, every character that parses as an integer on its own, so M401dn gives
        /// 401; a word with no digits gives an empty string.
        /// </summary>
        private string GetNumber(string ModelNumber)
        {
            string number = string.Empty;
            
            foreach (char item in ModelNumber.ToCharArray())
            {
                int num;
                if(int.TryParse(item.ToString(),out num))
                    number += item;
            }

            return number;
        }

        /// <summary>
        /// This is an overload of the inherited GetType that takes a string. It keeps each c, p or
        /// m after lower-casing, in their original order, so CP1525nw gives cp and every other
        /// letter is dropped.
        /// </summary>
        private string GetType(string ModelNumber)
        {
            string Type = string.Empty;
            
            foreach (char item in ModelNumber.ToLower().ToCharArray())
            {
                switch (item)
                {
                    case 'c':
                        Type += item;
                        break;

                    case 'p':
                        Type += item;
                        break;

                    case 'm':
                        Type += item;
                        break;
                }
            }

            return Type;
        }

        /// <summary>
        /// Takes the text after the last space of MakeAndModel. A value with no space is returned
        /// whole, and one that ends in a space yields an empty string.
        /// </summary>
        private string GetModelNumber(DeviceInfo device)
        {
            string ModelNumber= device.MakeAndModel;
            string[] modelWords = ModelNumber.Split(' ');
            ModelNumber = modelWords[modelWords.Length - 1];
            return ModelNumber;
        }

        /// <summary>
        /// Written by ProcessMessage for each HTTP request and read by the GET, PUT, POST and
        /// DELETE handlers, which pass them on to the device.
        /// </summary>
        private string userName=string.Empty;
        private string passWord=string.Empty;

        #endregion
    }
}
