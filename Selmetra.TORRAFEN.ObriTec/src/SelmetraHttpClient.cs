/*
 * Exposes the instrument's endpoints as async methods over one HttpClient. JSON endpoints are
 * deserialized into the Models types, screen, wave and setup return raw bytes, and PostKey sends a
 * key number. Methods taking a token pass it to the request, and the JSON GETs also check it
 * first.
 */
using Selmetra.TORRAFEN.ObriTec.Models;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Selmetra.TORRAFEN.ObriTec
{
    public class SelmetraHttpClient : IDisposable
    {
        private readonly HttpClient http;
        /// <summary>
        /// Default base address, replaced in the constructor when a non-empty address is given.
        /// Ping targets its Host.
        /// </summary>
        private readonly Uri uri = new Uri("http://192.168.80.1");

        /// <param name="address">base address of the instrument; null or empty keeps uri's own</param>
        public SelmetraHttpClient(string address = null)
        {
            if (!string.IsNullOrEmpty(address))
            {
                // A relative or malformed string throws UriFormatException here rather than at the
                // first request.
                uri = new Uri(address);
            }
            // Endpoint paths below are relative and resolve against BaseAddress. A base with a
            // path keeps that path only if it ends in '/'.
            http = new HttpClient
            {
                BaseAddress = uri,
            };
            // Set on the default headers, so every request, including the byte-array ones, sends
            // this Accept value.
            http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        }

        private void ValidateNotCanceled(CancellationToken cancellationToken)
        {
            // Fails before any request starts; the request itself also observes the token.
            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException("called in canceled state");
        }

        /// <summary>
        /// An ICMP echo to the host with the timeout in milliseconds. A timeout comes back as a
        /// reply status, not an exception.
        /// </summary>
        public async Task<System.Net.NetworkInformation.PingReply> Ping(int timeout = 2000) =>
             await new System.Net.NetworkInformation.Ping().SendPingAsync(uri.Host, timeout);

        public async Task<DiscoverDeviceResponse> DiscoverDevice(CancellationToken cancellationToken)
        {
            ValidateNotCanceled(cancellationToken);
            return await http.GetFromJsonAsync<DiscoverDeviceResponse>("device", cancellationToken);
        }
        public async Task<TriggerResponse> Trigger(CancellationToken cancellationToken)
        {
            ValidateNotCanceled(cancellationToken);
            return await http.GetFromJsonAsync<TriggerResponse>("trigger", cancellationToken);
        }

        public async Task<DriveInfoResponse> GetDriveInfo(DriveType driveType, CancellationToken cancellationToken)
        {
            ValidateNotCanceled(cancellationToken);
            // An undefined DriveType value throws before any request is sent.
            var driveArg = driveType switch
            {
                DriveType.Internal => "internal",
                DriveType.External => "external",
                _ => throw new ArgumentOutOfRangeException(nameof(driveType), driveType, null)
            };

            return await http.GetFromJsonAsync<DriveInfoResponse>("driveinfo?drivetype=" + driveArg, cancellationToken);
        }

        public async Task<SnapshotTimeResponse> GetSnapshotTime(CancellationToken cancellationToken)
        {
            ValidateNotCanceled(cancellationToken);
            return await http.GetFromJsonAsync<SnapshotTimeResponse>("snapshot/time", cancellationToken);
        }

        public async Task<SnapshotReadingsResponse> GetSnapshotReadings(int lastTime, CancellationToken cancellationToken)
        {
            ValidateNotCanceled(cancellationToken);
            // lastTime goes unchanged into last_time, as in each snapshot method.
            return await http.GetFromJsonAsync<SnapshotReadingsResponse>($"snapshot/readings?last_time={lastTime}", cancellationToken);
        }

        public async Task<byte[]> GetSnapshotScreen(int lastTime)
        {
            // No token and no cancel check. GetByteArrayAsync throws HttpRequestException on a
            // non-success status.
            return await http.GetByteArrayAsync($"snapshot/screen?last_time={lastTime}");
        }


        public async Task<byte[]> GetSnapshotWave(int lastTime)
        {
            return await http.GetByteArrayAsync($"snapshot/wave?last_time={lastTime}");
        }

        public async Task<byte[]> GetSnapshotSetup(int lastTime)
        {
            return await http.GetByteArrayAsync($"snapshot/setup?last_time={lastTime}");
        }

        public async Task<SnapshotActiveChannelsResponse> GetSnapshotActiveChannels(int lastTime, CancellationToken cancellationToken)
        {
            ValidateNotCanceled(cancellationToken);
            return await http.GetFromJsonAsync<SnapshotActiveChannelsResponse>($"snapshot/active_channels?last_time={lastTime}", cancellationToken);
        }

        public async Task<byte[]> GetLiveScreen()
        {
            return await http.GetByteArrayAsync("live/screen");
        }

        public async Task<PostKeyResponse> PostKey(int keyNumber, CancellationToken cancellationToken)
        {
            // Sends the key number as a text body; the response is disposed after its JSON is
            // read.
            using var msg = await http.PostAsync("keynr", new System.Net.Http.StringContent(keyNumber.ToString()), cancellationToken);
            // For example, 404 gives "post response 404 NotFound".
            if (!msg.IsSuccessStatusCode)
                throw new Exception($"post response {(int)msg.StatusCode} {msg.StatusCode}");
            return await msg.Content.ReadFromJsonAsync<PostKeyResponse>(cancellationToken: cancellationToken);
        }


        #region IDisposable Support
        /// <inheritdoc />
        public void Dispose()
        {
            // Later HTTP calls fail because the HttpClient is disposed; Ping doesn't use it.
            http?.Dispose();
        }
        #endregion

    }
}
