/*
 * Sends the last captured image to a local HTTP service along with four numbers picked by the code
 * string, and turns the reply into an ImageProcessResponse. The image and the view model's logo
 * are Base64-encoded, put into a ServerRequestModel and posted as JSON. A reply with Status true
 * gives a success that holds a copy of the returned bitmap. An unknown code, a false Status or any
 * exception gives a failure instead, so the method does not throw to its caller.
 */
using Newtonsoft.Json;
using SelfUI.Models;
using SelfUI.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {
        public static async Task<ImageProcessResponse> ProcessImage(ImageProcessRequest request, string decupeCode, string countryCode, string deviceName)
        {
            try
            {

                // The table is rebuilt on every call. Each code maps to exactly four integers,
                // which are sent unchanged as strings in Param1 to Param4.
                Dictionary<string, int[]> values = new Dictionary<string, int[]>();

                values.Add("BIO", new int[] { 590, 708, 386, 70 });
                values.Add("VES", new int[] { 532, 708, 342, 70 });
                values.Add("NIST", new int[] { 590, 590, 386, 70 });
                values.Add("SCH28", new int[] { 414, 532, 386, 70 });
                values.Add("SCH", new int[] { 414, 532, 406, 56 });
                values.Add("CA", new int[] { 590, 826, 390, 118 });
                values.Add("IR", new int[] { 590, 590, 386, 70 });
                values.Add("SCH4", new int[] { 414, 532, 386, 70 });

                // A code that is not in the table sends no request and falls through to the
                // generic failure below. A null code makes TryGetValue throw, which ends in the
                // catch.
                if (values.TryGetValue(decupeCode, out var parameters) && parameters.Length == 4)
                {
                    ServerRequestModel serverRequestModel = new ServerRequestModel();
                    // Only the last entry of Captureds is sent. An empty list makes Last throw,
                    // and the catch turns that into a failure.
                    serverRequestModel.Base64Captured = ConvertToBase64(request.Captureds.Last().Path);
                    serverRequestModel.DecupeCode = decupeCode;
                    serverRequestModel.Param1 = parameters[0].ToString();
                    serverRequestModel.Param2 = parameters[1].ToString();
                    serverRequestModel.Param3 = parameters[2].ToString();
                    serverRequestModel.Param4 = parameters[3].ToString();
                    // The format is 'country - code | day.month.year hour:minute:second | device',
                    // using local time.
                    serverRequestModel.Description = $"{countryCode} - {decupeCode} | {DateTime.Now:dd.MM.yyyy HH:mm:ss} | {deviceName}";
                    serverRequestModel.Base64Logo = ConvertToBase64(MainViewModel.Instance.Logo);
                    var json = JsonConvert.SerializeObject(serverRequestModel);
                    using (var httpClient = new HttpClient())
                    {
                        var content = new StringContent(json, Encoding.UTF8, "application/json");
                        // The HTTP status is not checked, so the body is parsed whatever the
                        // status. A body that cannot be read as the model throws into the catch.
                        var response = await httpClient.PostAsync("http://127.0.0.1:7000/velvalin_biometric", content);
                        var responseStream = await response.Content.ReadAsStreamAsync();
                        using (StreamReader streamReader = new StreamReader(responseStream))
                        {

                            using (JsonTextReader reader = new JsonTextReader(streamReader))
                            {
                                var serializer = new JsonSerializer();
                                var serverResponseModel = serializer.Deserialize<ServerResponseModel>(reader);
                                if (serverResponseModel.Status)
                                {
                                    // The decoded bitmap is disposed when this block ends, so a
                                    // clone is returned and the caller owns that clone. QR is left
                                    // null.
                                    using (Bitmap decodedImage = (Bitmap)Base64ToImage(serverResponseModel.Base64Captured))
                                    {
                                        return new ImageProcessResponse
                                        {
                                            Success = true,
                                            Image = (Bitmap)decodedImage.Clone(),
                                            QR = null,
                                            Message = "Image processed successfully"
                                        };
                                    }
                                }
                            }
                        }
                    }
                }
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred",
                };
            }
            catch (Exception ex)
            {
                // Every exception, including network and JSON errors, becomes a failure whose
                // message carries the exception text.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + ex.Message,
                };
            }
        }
    }
}
