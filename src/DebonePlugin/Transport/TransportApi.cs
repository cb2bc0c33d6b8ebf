/*
 * Wraps the inventory server's HTTP API: getting an access token, and listing, creating and
 * posting transformation documents. GetToken stores a bearer token on the shared HttpClient, so it
 * has to succeed before the other calls can be authorized. Each method turns a non-success status
 * into a Failure holding the status code and response body. An exception raised during the request
 * becomes a Failure holding its message instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api.VELRERIA.DebonePlugin.Transport.TransportModels;

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Transport
{
    internal class TransportApi
    {
        private readonly HttpClient _httpClient;
        
        private readonly int _timeoutBetweenRequests;
        private readonly string _serverUrl;
        private readonly string _apiKey;
        private readonly string _appId;
        private readonly string _clientSecret;
        private readonly string _orgId;
        
        /// <summary>
        /// timeoutBetweenRequests is in milliseconds, as Thread.Sleep takes it below.
        /// </summary>
        internal TransportApi(string serverUrl, string apiKey, string appId, string clientSecret, string orgId, int timeoutBetweenRequests)
        {
            _serverUrl = serverUrl;
            _apiKey = apiKey;
            _appId = appId;
            _clientSecret = clientSecret;
            _orgId = orgId;
            _timeoutBetweenRequests = timeoutBetweenRequests;
            // The requests below pass absolute URLs built from _serverUrl, which take precedence
            // over BaseAddress; the 20-second timeout applies to each request.
            _httpClient = new HttpClient { BaseAddress = new Uri(_serverUrl) };
            _httpClient.DefaultRequestHeaders.Add("Accept-Language", "En");
            _httpClient.Timeout = TimeSpan.FromSeconds(20);
        }

        public async Task<Result<string>> GetToken()
        {
            try
            {
                var url = $"{_serverUrl}/api/v2/access_token";
                var content = new StringContent(JsonConvert.SerializeObject(new TokenRequest { ApiKey = _apiKey, AppId = _appId, ClientSecret = _clientSecret }), Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync(url, content);
                var responseContent = await response.Content.ReadAsStringAsync();

                // Checked after the body is read, so a failure message includes what the server
                // returned, e.g. Unauthorized followed by the body text.
                if (!response.IsSuccessStatusCode)
                    return Result<string>.Failure($"{response.StatusCode} {responseContent}");

                // A body that deserializes to null makes .Token throw, and the catch turns that
                // into a Failure.
                var token = JsonConvert.DeserializeObject<TokenResponse>(responseContent).Token;

                // Set on the client's default headers, so every later request from this instance
                // carries it until GetToken runs again; the Success value is empty, not the token.
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return Result<string>.Success(string.Empty);
            }
            catch (Exception exception)
            {
                return Result<string>.Failure(exception.Message);
            }
        }
        
        public async Task<Result<List<AllSubstitutionsDocumentResponse>>> GetAllSubstitutionDocuments(
            string date)
        {
            try
            {
                string url = $"{_serverUrl}/api/inventory/v1/transformation_document/list";
                // Passing the same date as From and To asks for a single day's documents; the date
                // string is sent as given.
                var content = new StringContent(JsonConvert.SerializeObject(new AllSubstitutionsRequest { OrgId = _orgId, From = date, To = date }), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _httpClient.PostAsync(url, content);
                string responseContent = await response.Content.ReadAsStringAsync();
            
                if (!response.IsSuccessStatusCode)
                    return Result<List<AllSubstitutionsDocumentResponse>>.Failure($"{response.StatusCode} {responseContent}");
            
                // A JSON null body deserializes to null, which is then returned inside a Success.
                return Result<List<AllSubstitutionsDocumentResponse>>.Success(JsonConvert.DeserializeObject<List<AllSubstitutionsDocumentResponse>>(responseContent));
            }
            catch (Exception exception)
            {
                return Result<List<AllSubstitutionsDocumentResponse>>.Failure(exception.Message);
            }
        }
        
        public async Task<Result<string>> CreateSubstitutionDocument(CreateSubstitutionDocumentRequest body)
        {
            // Blocks the calling thread for _timeoutBetweenRequests milliseconds before every
            // create, outside the try, so the pause happens even when the request later fails.
            System.Threading.Thread.Sleep(_timeoutBetweenRequests);
            
            try
            {
                string url = $"{_serverUrl}/api/inventory/v1/transformation_document/create";
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _httpClient.PostAsync(url, content);
                string responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                    return Result<string>.Failure($"{response.StatusCode} {responseContent}");

                // On success, the value is the DocumentId read from the response.
                return Result<string>.Success(JsonConvert.DeserializeObject<CreateSubstitutionDocumentResponse>(responseContent).DocumentId);
            }
            catch (Exception exception)
            {
                return Result<string>.Failure(exception.Message);
            }
        }

        public async Task<Result<string>> PostSubstitutionDocument(PostSubstitutionDocumentRequest body)
        {
            try
            {
                string url = $"{_serverUrl}/api/inventory/v1/transformation_document/post";
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _httpClient.PostAsync(url, content);
                string responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                    return Result<string>.Failure($"{response.StatusCode} {responseContent}");

                // Success carries an empty string; only the status code matters here.
                return Result<string>.Success(string.Empty);
            }
            catch (Exception exception)
            {
                return Result<string>.Failure(exception.Message);
            }
        }
    }
}
