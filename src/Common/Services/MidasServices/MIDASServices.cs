/* --------------------------------------------------------------------------------
/* CREATED: 31/01/2022
/* PURPOSE: Integration of MIDAS Login, Logout and file upload to MIDAS
/* --------------------------------------------------------------------------------
*/
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Security.Cryptography;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Keysight.BenchVue.Common.UI.Controls.GenericExport.MidasExport;
using System.Web;
using System.Management;

namespace Keysight.BenchVue.Common.Services.MidasServices
{
    public static class MIDASServices
    {
        #region Global data and constants
        public static string UserName;
        public static string PassWord;
        public static string AccessToken;
        public static string RefreshToken;

        public static string MIDASEnv;
        public static string MIDASRegion;
        public static string MIDASUrl;
        public static string MIDASRealmUrl;
        public static string LoginUrl;
        public static string FileUploadUrl;
        private static string sLOGIN_FILE = "login.json";
        private static string sVERINFO_FILE = "verinfo.json";
        public static bool IsRememberMe = true;
        #endregion

        #region Private data and constants
        private static string EncrptDecrptKEY = "YOUR_ENCRYPTION_KEY";
        #endregion

        #region Public data and constants
        public static bool IsLoginSucess = false;
        public static string ExportFileFullPath= "";
        public static string ExportFileName = "";
        public static String APIResponse = "";

        public static string ProdServerUrl = Properties.Settings.Default.MidasVerinfoUrl;
        #endregion

        #region WriteLoginDetails - Write login info in file
        //private method to write login info in file. Useful in MIDAS file upload is implemented.
        //default login file is login.json , and stored in %appData%/Keysight/MIDAS path
        //Encrypts the login info before storing
        //json is used to store login details in the file
        //Invoke Load login details to retrieve the details

        private static void WriteLoginDetails()
        {
            try
            {
                var w = new
                {
                    UserName,
                    PassWord,
                    AccToken = AccessToken,
                    RefToken = RefreshToken,
                    RememberMe = IsRememberMe
                };
                var loginInfo = EncryptDecryptText(JsonConvert.SerializeObject(w));

                string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Keysight" + "/MIDAS";
                Directory.CreateDirectory(filePath);
                File.WriteAllText(filePath + "/" + sLOGIN_FILE, loginInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to write user login details : " + ex);
            }
        }
        #endregion

        #region isUserLoginSucess -  simple wrapper to check if user login is success
        //public method to check if usre login is success.
        //Useful when to check login status irrespective of upload status
        public static bool isUserLoginSucess()
        {
            LoadLoginDetails();
            return IsLoginSucess;
        }
        #endregion

        #region LoadLoginDetails - Load login info from file
        //public method to read login info in file. Useful in MIDAS file upload is implemented.
        //default login file is login.json , and stored in %appData%/Keysight/MIDAS path
        //decrypts the login info when loading
        //json is used to store login details in the file
        //Invoke Load login details to retrieve the details
        public static void LoadLoginDetails()
        {
            IsLoginSucess = false;
            UserName = "";
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Keysight" + "/MIDAS" + "/" + sLOGIN_FILE;

            if (File.Exists(filePath))
            {
                string loginData = File.ReadAllText(filePath);
                loginData = JsonConvert.SerializeObject(loginData);
                loginData = EncryptDecryptText(loginData).Remove(0, 1);
                JObject jLoginData = JObject.Parse(loginData.Remove(loginData.Length - 1, 1));
                UserName = (string)jLoginData["UserName"];
                PassWord = (string)jLoginData["PassWord"];
                AccessToken = (string)jLoginData["AccToken"];
                RefreshToken = (string)jLoginData["RefToken"];
                IsRememberMe = (bool)jLoginData["RememberMe"];
                if (IsRememberMe && AccessToken.Length > 1 && UserName.Length > 1)
                {
                    IsLoginSucess = true;
                }

            }
        }
        #endregion

        #region LoadVerionInfo - Load MIDAS Release version details from a local file
        //Release version details are stored in %localAppData%/Keysight/BenchVue/MIDAS 
        //This file will be downloaded from Keysight cloud and stored in appData once. 
        //The default URL is used to download it.
        //Need intranet access when loading for the first time. Once loaded subsequent calls are not required.
        //Load the settings in the static fields
        public static void LoadVerionInfo()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string verinfoPath = System.IO.Path.Combine(localAppData, "Keysight", "BenchVue", "MIDAS");


            string filePath = System.IO.Path.Combine(verinfoPath, sVERINFO_FILE);

            //Get Verinfo file only when required when file  doesnot exist and connected to internet
            if (!File.Exists(filePath))
            {
                //Get Midas access details from Prod server
                Task.Run(async () => await WriteVerinfoDetails()).Wait();
            }
            if (File.Exists(filePath))
            {
                string verinfoDetails = File.ReadAllText(filePath);
                verinfoDetails = JsonConvert.DeserializeObject(verinfoDetails).ToString();  //Remove "\" if added by JSON serializer
                JObject jverinfo = JObject.Parse(verinfoDetails); //Parse a nested object to obtain at Release
                string env = (string)jverinfo["releases"][0]["setup"][0]["environment"];
                string region = (string)jverinfo["releases"][0]["setup"][0]["region"];
                string realm_name_url = (string)jverinfo["releases"][0]["setup"][0]["realm_name_url"];
                string auth_url = (string)jverinfo["releases"][0]["setup"][0]["auth_url"];
                string file_upload_url = (string)jverinfo["releases"][0]["setup"][0]["file_upload_url"];
                string midas_url = (string)jverinfo["releases"][0]["setup"][0]["midas_url"];
                //Update the static values
                MIDASEnv = env;
                MIDASRegion = region;
                FileUploadUrl = file_upload_url;
                MIDASRealmUrl = realm_name_url;
                MIDASUrl = midas_url;
                LoginUrl = auth_url;
            }
        }
        #endregion

        #region Login - Implement MIDAS Login module
        //Pre-requisites - User name and password
        //LoginUrl - Constructed internally by appending a proper relam name to realm url.
        //return - true if login is successful
        public static async Task<bool> Login(string uName, string passWd, bool isRemember)
        {
            IsLoginSucess = false;

            // Check the login URL to be used for login which is read from the %localappdata%\Keysight\BenchVue\MIDAS\verinfo.json
            if (!((uName.Split('@').Length == 2) && (LoginUrl != null)))
            {
                // Login is not possible so return
                return IsLoginSucess;
            }
            //Bind Realmaname to LoginUrl template

            var realmName = await GetRealmName(uName);
            string LoginUrl1 = LoginUrl;
            LoginUrl1 = LoginUrl1.Replace("<REALM_NAME>", realmName);
            AccessToken = "";
            RefreshToken = "";
            IsLoginSucess = false;
            UserName = uName;
            PassWord = passWd;
            IsRememberMe = isRemember;
            var bodyParameters = new Dictionary<string, string>
                    {
                        { "Content-Type", "application/x-www-form-urlencoded" },
                        { "username", UserName},
                        { "password", PassWord},
                        { "client_id", "YOUR_CLIENT_ID" },
                        { "grant_type", "password" }
                    };

            try
            {
                using (var client = new HttpClient())
                {

                    var response = await client.PostAsync(LoginUrl1, new FormUrlEncodedContent(bodyParameters));

                    IsLoginSucess = response.IsSuccessStatusCode;
                    if (IsLoginSucess)
                    {
                        dynamic jresult = JObject.Parse(await response.Content.ReadAsStringAsync());
                        foreach (var result in jresult)
                        {
                            if (result.Name == "access_token")
                            {
                                AccessToken = result.Value.ToString();
                            }
                            else if (result.Name == "refresh_token")
                            {
                                RefreshToken = result.Value.ToString();
                            }
                        }
                        if (IsRememberMe)
                        {
                            WriteLoginDetails();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return IsLoginSucess;
        }
        #endregion

        #region UploadFile - Implement MIDAS File upload
        //Inputs : filePath, description, tags and metaData field. 
        //Return : true if upload is successful ; false if upload failed
        //Pre-requisites : Login is successful. Need proper Access token in place
        public static async Task<bool> UploadFile(string filePath, string description, string[] tags, List<string> metaData)
        {
            try
            {
                if (IsLoginSucess == false)
                {
                    return (false);
                }
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    throw new ArgumentNullException("filePath");
                }
                else if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException("File [" + filePath + "] not found.");
                }

                var client = new HttpClient();
                var form = new MultipartFormDataContent();
                var content = new StreamContent(File.OpenRead(filePath));

                content.Headers.ContentType =
                  MediaTypeHeaderValue.Parse("multipart/form-data");


                form.Add(content, "file", Path.GetFileName(filePath));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AccessToken);

                // inserted encoding
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("ISO-8859-9");

                string url1 = FileUploadUrl + "?description=" + System.Web.HttpUtility.UrlEncode(description, enc); // inserted encoding

                if (metaData.Count() != 0)
                {
                    // Each item is already a JSON object (its texts escaped), so the items are joined into a JSON
                    // array as they stand, in the UTF-8 bytes read as before.
                    string jsonString1 = Encoding.Default.GetString(Encoding.UTF8.GetBytes("[" + string.Join(",", metaData) + "]"));
                    jsonString1 = System.Web.HttpUtility.UrlEncode(jsonString1, enc);

                    url1 = url1 + "&metadata=" + jsonString1;
                }

                if (tags.Length != 0)
                {
                    string tagString = "";

                    for (int j = 0; j < tags.Length; j++)
                    {
                        tagString = tagString + "&tag=" + System.Web.HttpUtility.UrlEncode(tags.ElementAt(j), enc);
                    }

                    url1 = url1 + tagString;
                }

                var response = await client.PostAsync(url1, form);

                dynamic jresult;


                if (!response.IsSuccessStatusCode)
                {
                    jresult = JObject.Parse(await response.Content.ReadAsStringAsync());
                    foreach (var result in jresult)
                    {
                        if (result.Name == "message") { APIResponse = result.Value.ToString(); }
                    }
                }

                response.EnsureSuccessStatusCode();

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                var s = ex.Message.ToString();
                return (false);
            }


        }
        #endregion

        #region LogOut -  Clear Login details
        //Clear login details from memory and file system

        public static void LogOut()
        {
            UserName = "";
            PassWord = "";
            AccessToken = "";
            RefreshToken = "";
            IsLoginSucess = false;
            IsRememberMe = false;

            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Keysight" + "/MIDAS" + "/" + sLOGIN_FILE;
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        #endregion

        #region EncryptDecryptText - Encrypt or decrypt the text
        //Uses XOR function for encryption and decryption
        //Input and output are same string formats

        public static string EncryptDecryptText(string txtToEncrptAndDecript)
        {
            //this is used to both Encript and Decrypt the text because it uses
            //XOR Function and XORing a value to its self converts it to 0    : Encrypt
            //and XORing 0 to a value is the value itself                      : Decrypt

            int key = 375;
            txtToEncrptAndDecript = txtToEncrptAndDecript.Trim(); //this is to remove special character space (' ') from the string
            var inSb = new StringBuilder(txtToEncrptAndDecript);
            var outSb = new StringBuilder(txtToEncrptAndDecript.Length);
            char c;
            for (int i = 0; i < txtToEncrptAndDecript.Length; i++)
            {
                c = inSb[i];
                c = (char)(c ^ key);
                outSb.Append(c);
            }
            return outSb.ToString();
        }
        # endregion

        #region EncryptString - Encrypt or decrypt the text
        //Uses System.Security.Cryptography function for encryption and decryption
        //Input and output are same string formats
        //returns the plain text if encryption fails
        public static string EncryptString(string plainText)
        {
            try
            {
                byte[] iv = new byte[16];
                byte[] array;

                using (Aes aes = Aes.Create())
                {
                    aes.Key = UTF8Encoding.UTF8.GetBytes(EncrptDecrptKEY);
                    aes.IV = iv;

                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                            {
                                streamWriter.Write(plainText);
                            }

                            array = memoryStream.ToArray();
                        }
                    }
                }

                return Convert.ToBase64String(array);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return plainText;
            }
        }
        #endregion

        #region DecryptString - Decrypt the text
        //Uses System.Security.Cryptography function for decryption
        //Input and output are same string formats
        //returns the cipher text if decryption fails
        public static string DecryptString(string cipherText)
        {
            try
            {
                byte[] iv = new byte[16];
                byte[] buffer = Convert.FromBase64String(cipherText);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = UTF8Encoding.UTF8.GetBytes(EncrptDecrptKEY);
                    aes.IV = iv;
                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream(buffer))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader((Stream)cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return cipherText;
            }

        }
        #endregion

        #region OpenMidasExportDialog - Opens MIDAS login / File upload window
        //Inputs
        //fullPath - full path of the file name to be uploaded to MIDAS
        //Internal Static variables in this file are set to this file name and file path name
        //Return true if file upload to midas is succssful
        public static Boolean OpenMidasExportDialog(string fullPath)
        {
            ExportFileFullPath = fullPath;
            ExportFileName = Path.GetFileName(fullPath);

            var dialog = new MidasExportView();
            var vm = dialog.ViewModel;
            vm._MidasExportView = dialog;

            dialog.Focus();
            var res = dialog.ShowDialog().Value;

            /*the dialog is showing the login UI because of this coding MidasexportViewModel-->LoadLoginDetails();-->MidasServices.LoadLoginDetails(); */
            if (vm._IsExportButtonClicked == true)
            {
                vm._IsExportButtonClicked = false;
                string description = vm.Description;
                string[] tags = { vm.text1, vm.text2, vm.text3, vm.text4, vm.text5 };
                List<string> MetadataField = vm.GetMetaDataFields();
                var myTask = Task.Run(() => UploadFile(fullPath, description, tags, MetadataField));
                myTask.Wait();

                return myTask.Result;
            }
            return false;
        }
        #endregion

        #region GetRealmName - Get real name from cloud with email ID
        //mail ID is used to pick the right realm name
        //Return realm name
        //Subfuntion used in above Login method
        // Pre-requisites
        //Midas URL is pointing to right environment (prod, int, staging)
        public static async Task<string> GetRealmName(string email)
        {
            string realmName = string.Empty;
            using (var httpClient = new HttpClient())
            {
                var content = await httpClient.GetStringAsync(MIDASRealmUrl.ToString() + "?email=" + HttpUtility.UrlEncode(email));
                content = JsonConvert.DeserializeObject(content).ToString();  //Remove "\" if added by JSON serializer
                JObject jresult = JObject.Parse(content); //Parse a nested object to obtain at Release
                realmName = (string)jresult["data"]["realmName"];
            }
            return realmName;
        }
        #endregion
        #region IsProdServerReady - Get authentication access 
        /// <summary>
        /// Are all the required fields to login and submit files ready.
        /// Check Emailddress for realm name and generate LoginUrl
        /// Check FileupLoadUrl
        /// </summary>
        /// <returns>bool</returns>
        public static bool IsProdServerReady()
        {
            LoadVerionInfo();


            bool bThereIsAccess = false;
            //Check if all the URLs are set before enabling the ready button
            if ((MIDASRealmUrl == null) || (LoginUrl == null) || (FileUploadUrl == null) || (MIDASUrl == null))
            {
                bThereIsAccess = false;
            }
            else
            {
                bThereIsAccess = true;
            }
            return bThereIsAccess;
        }
        #endregion

        #region IsConnectedToInternet -   Check connectivity to the Internet
        //Check Host network connectivity to the Internet. 
        //If yes, then allow to Connect to Prod server to get MIDAS access detailss
        //[DllImport("wininet.dll")] : Described in C++ #include Wininet.h

        public static bool IsConnectedToInternet()
        {
            // The code uses InternetGetConnectedState API in the Wininet dll. To get a connectivity state,
            // after calling the API, you should check the local Boolean variable that you've declared then pass it as a parameter to
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }

        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        #endregion

        #region Get Verinfo Config file from Prod Server  - WriteVerinfoDetails
        /// <summary>
        /// Get Verion information for MIDAS PROD server
        /// This is a one time activity and stored in ../MIDAS/verinfo.json
        /// </summary>
        /// <returns>Task</returns>
        public static async Task WriteVerinfoDetails()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string verinfoPath = System.IO.Path.Combine(localAppData, "Keysight", "BenchVue", "MIDAS");
            string filePath = System.IO.Path.Combine(verinfoPath, sVERINFO_FILE);

            //Get Verinfo file only when required when file  doesnot exist and connected to internet
            if ((!File.Exists(filePath)) && IsConnectedToInternet())
            {
                try
                {
                    using (var httpClient = new HttpClient())
                    {
                        var content = await httpClient.GetStringAsync(ProdServerUrl);
                        content = JsonConvert.DeserializeObject(content).ToString();  //Remove "\" if added by JSON serializer
                        if (Directory.Exists(verinfoPath) == false)
                        {
                            Directory.CreateDirectory(verinfoPath);
                        }
                        File.WriteAllText(filePath, content);
                    }
                    LoadVerionInfo();// Update latest settigns in the static fields
                }
                catch
                {
                    //No need to log the exception..  
                    //It fails only when user has no VPN access to Prod server or because of file store firewall limitations
                    //Or when URL is blocked by proxy server at the organization.
                }
            }
        }
        #endregion
    }
}
