/*
 * Uploads stored tracking events to a remote track endpoint in batches, on a background task.
 * Start runs UploadLoop with the shared cancellation source. The loop takes up to 20 events at a
 * time from the local database and posts them through PostTracks, and it deletes and counts them
 * only after the server confirms. PostTracks turns every outcome into a PostResponse whose
 * ErrorClass, chosen by the two CheckError overloads, says whether to retry and after what delay.
 * StopAsync cancels and awaits that loop, then can run a second loop with limit 1 and no token to
 * drain what is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.Tracking.Database;
using Selmetra.TORRAFEN.Tracking.Database.Model;

namespace Selmetra.TORRAFEN.Tracking
{
    public class Uploader : IDisposable
    {
        private readonly ILogger log = Log.ForContext<Uploader>();

        private const string TrackUrl = "https://api-eu.mixpanel.com/track";
        public const string TrackToken = "YOUR_MIXPANEL_PROJECT_TOKEN";

        /// <summary>
        /// Address the tracks are posted to; TrackUrl unless a setting names another.
        /// </summary>
        private readonly string trackUrl;

        /// <summary>
        /// A null or empty argument falls back to the TrackUrl constant, so new Uploader() and new
        /// Uploader("") both post to the default address.
        /// </summary>
        public Uploader(string trackUrl = null)
        {
            this.trackUrl = string.IsNullOrEmpty(trackUrl) ? TrackUrl : trackUrl;
        }

        /// <summary>
        /// This source is created once and never replaced. After StopAsync has canceled it, a later
        /// Start hands the loop a token that is already canceled, and the loop ends without
        /// uploading.
        /// </summary>
        private readonly CancellationTokenSource taskCanceler = new CancellationTokenSource();
        /// <summary>
        /// The task is null while no loop runs; Start sets it, and StopAsync awaits it and clears
        /// it.
        /// </summary>
        private Task task;

        internal void Start()
        {
            // The loop runs on the thread pool with no limit. It ends only on cancellation, on a
            // fatal post error, or on an exception outside its per-pass handler.
            this.task = Task.Run(async () => await UploadLoop(this.taskCanceler.Token));
        }

        internal async Task StopAsync(bool uploadRemainingEvents)
        {
            this.log.Debug("stopping...");
            // When no loop is running, nothing is canceled and no final upload happens, even if
            // uploadRemainingEvents is true.
            if (this.task != null)
            {
                this.taskCanceler.Cancel(true);
                // UploadLoop catches every exception in its outer handler, so this await completes
                // normally once the loop has seen the cancellation.
                await this.task.ConfigureAwait(false);
                this.task?.Dispose();
                this.task = null;

                if (uploadRemainingEvents)
                {
                    this.log.Verbose("uploading remaining events");
                    // With limit 1 and no token, the loop posts full batches back to back because
                    // each needs no wait. It returns at the first wait it would begin, which
                    // follows a short or empty batch, a recoverable error or an unexpected
                    // exception.
                    await Task.Run(async () => await UploadLoop(limit: 1)).ConfigureAwait(false);
                }
            }
            this.log.Debug("stopped");
        }

        /// <summary>
        /// The limit counts waits, not batches. When it is null, the loop waits as often as needed.
        /// When it is a number, it is decremented before each wait, and the loop returns at zero
        /// instead of sleeping. Passes that need no wait, such as the first pass or the pass after
        /// a full batch, never touch it.
        /// </summary>
        private async Task UploadLoop(CancellationToken cancel = default, int? limit = null)
        {
            this.log.Debug($"loop started, {nameof(limit)}={limit}");
            TimeSpan sleep = TimeSpan.Zero;

            try
            {
                using (Database.DatabaseConnection db = await DatabaseConnection.OpenAsync(cancel))
                {
                    while (!cancel.IsCancellationRequested)
                    {
                        try
                        {
                            if (sleep != TimeSpan.Zero)
                            {
                                if (limit != null)
                                {
                                    limit--;
                                    if (limit <= 0)
                                    {
                                        this.log.Verbose("limit reached");
                                        return;
                                    }
                                }
                                // Cancellation during this delay throws
                                // OperationCanceledException, which the handler below turns into a
                                // normal return.
                                await Task.Delay(sleep, cancel);
                            }

                            IReadOnlyCollection<Event> events = await db.GetEvents(count: 20, cancel);
                            // An empty table sets a one-minute wait, so a draining loop with a
                            // limit stops on its next pass.
                            if (events.Count == 0)
                            {
                                sleep = TimeSpan.FromMinutes(1);
                                this.log.Verbose($"no events, try again in {sleep}");
                                continue;
                            }

                            var response = await PostTracks(events, cancel);
                            if (response.Success)
                            {
                                this.log.Debug($"{events.Count} events uploaded");
                                // Events are deleted only after a confirmed post, so a failed or
                                // rejected post leaves them stored for a later batch.
                                await db.DeleteEventsAsync(events, cancel);

                                // uploaded event count
                                Database.Model.About about = await db.GetAboutAsync();
                                // SentEvents is a running total: the About record is read, this
                                // batch's count is added, and the record is written back.
                                about.SentEvents += events.Count;
                                await db.SetAboutAsync(about, cancel);

                                // A full batch of 20 suggests more rows are waiting, so the next
                                // fetch happens at once. A shorter batch means the table is
                                // drained, so the loop waits a minute.
                                sleep = events.Count == 20 ? TimeSpan.Zero : TimeSpan.FromMinutes(1);
                                continue;
                            }

                            // A recoverable error waits the delay that ErrorClass carries. A
                            // TryAgain with TimeSpan.Zero would retry at once and skip the limit
                            // check.
                            if (response.Error.IsRecoverable)
                            {
                                sleep = response.Error.Delay;
                                this.log.Warning($"recoverable error, try again in {sleep}");
                                continue;
                            }
                            // A fatal error ends the loop, and the unsent events stay in the
                            // database.
                            this.log.Warning("fatal error");
                            return;
                        }
                        catch (OperationCanceledException)
                        {
                            // This catches cancellation from the delay and the database calls, and
                            // also the cancellation that PostTracks rethrows when the token is
                            // canceled.
                            this.log.Debug("canceled");
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure in one pass, such as a database read, delete or
                            // About update, waits five minutes and tries again. With a limit, that
                            // wait counts against it.
                            sleep = TimeSpan.FromMinutes(5);
                            this.log.Warning(ex, $"unexpected error, try again in {sleep}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This handler is reached mainly when opening the database fails, because that
                // call is outside the per-pass try. The error is logged and the loop ends.
                this.log.Error(ex, "loop failed");
            }
            finally
            {
                this.log.Debug("loop finished");
            }
        }

        /// <summary>
        /// Network and HTTP failures come back as a PostResponse instead of being thrown. Only an
        /// OperationCanceledException raised while cancellationToken is canceled propagates.
        /// </summary>
        private async Task<PostResponse> PostTracks(IReadOnlyCollection<Event> events, CancellationToken cancellationToken)
        {
            try
            {
                // Each event's Json is inserted as-is between commas. For example, two events with
                // Json {"a":1} and {"b":2} give data=[{"a":1},{"b":2}], which
                // FormUrlEncodedContent then URL-encodes together with ip=1.
                var payload = new[]
                {
                    new KeyValuePair<string, string>("data", $"[{string.Join(",", events.Select(e => e.Json))}]"),
                    new KeyValuePair<string, string>("ip", "1")
                };

                using (HttpClient client = new HttpClient())
                using (FormUrlEncodedContent content = new FormUrlEncodedContent(payload))
                {
                    // Clearing the headers first means the Content-Type added next is the only one
                    // sent with the body.
                    content.Headers.Clear();
                    content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                    HttpResponseMessage rsp = await client.PostAsync(this.trackUrl, content, cancellationToken);
                    // ReadAsStringAsync takes no token here, so cancellation is observed only
                    // while the post itself is in progress.
                    string rspContent = await rsp.Content.ReadAsStringAsync();

                    // Success needs both a 2xx status and a body of exactly "1". A 2xx with any
                    // other body, even "1" followed by a newline, is retried after five minutes.
                    if (rsp.IsSuccessStatusCode && rspContent == "1") return new PostResponse(null);
                    if (rsp.IsSuccessStatusCode)
                    {
                        this.log.Warning($"invalid rsp content " + rspContent);
                        return new PostResponse(ErrorClass.TryAgain(TimeSpan.FromMinutes(5)));
                    }

                    this.log.Warning($"invalid rsp status {rsp.StatusCode}");
                    return new PostResponse(CheckError(rsp.StatusCode));
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // The filter lets a cancellation that this token did not cause, such as an
                // HttpClient timeout, fall through to the general handler and be retried.
                throw;
            }
            catch (Exception ex)
            {
                this.log.Warning(ex, $"post failed");
                // When a WebException is found in the failure, its status picks the error class
                // through CheckError. Any other exception is retried after five minutes.
                WebException we = ex.FindExceptionOfType<WebException>();
                return we != null
                    ? new PostResponse(CheckError(we))
                    : new PostResponse(ErrorClass.TryAgain(TimeSpan.FromMinutes(5)));
            }
        }

        /// <summary>
        /// Only 400, 401 and 403 are fatal. Every other status, listed or not, maps to a
        /// five-minute retry, because the listed cases share the return of the default case.
        /// </summary>
        private static ErrorClass CheckError(HttpStatusCode status)
        {
            switch (status)
            {
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    return ErrorClass.Fatal();

                case HttpStatusCode.Continue:
                case HttpStatusCode.SwitchingProtocols:
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.Accepted:
                case HttpStatusCode.NonAuthoritativeInformation:
                case HttpStatusCode.NoContent:
                case HttpStatusCode.ResetContent:
                case HttpStatusCode.PartialContent:
                case HttpStatusCode.MultipleChoices:
                case HttpStatusCode.MovedPermanently:
                case HttpStatusCode.Found:
                case HttpStatusCode.SeeOther:
                case HttpStatusCode.NotModified:
                case HttpStatusCode.UseProxy:
                case HttpStatusCode.Unused:
                case HttpStatusCode.TemporaryRedirect:
                case HttpStatusCode.PaymentRequired:
                case HttpStatusCode.NotFound:
                case HttpStatusCode.MethodNotAllowed:
                case HttpStatusCode.NotAcceptable:
                case HttpStatusCode.ProxyAuthenticationRequired:
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.Conflict:
                case HttpStatusCode.Gone:
                case HttpStatusCode.LengthRequired:
                case HttpStatusCode.PreconditionFailed:
                case HttpStatusCode.RequestEntityTooLarge:
                case HttpStatusCode.RequestUriTooLong:
                case HttpStatusCode.UnsupportedMediaType:
                case HttpStatusCode.RequestedRangeNotSatisfiable:
                case HttpStatusCode.ExpectationFailed:
                case HttpStatusCode.UpgradeRequired:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.NotImplemented:
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                case HttpStatusCode.HttpVersionNotSupported:
                default:
                    return ErrorClass.TryAgain(TimeSpan.FromMinutes(5));
            }
        }

        /// <summary>
        /// TrustFailure and MessageLengthLimitExceeded stop uploads. The listed statuses retry
        /// after five minutes, and any status not listed retries after ten.
        /// </summary>
        private static ErrorClass CheckError(WebException exception)
        {
            switch (exception.Status)
            {
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.MessageLengthLimitExceeded:
                    return ErrorClass.Fatal();

                case WebExceptionStatus.Success:
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.PipelineFailure:
                case WebExceptionStatus.RequestCanceled:
                case WebExceptionStatus.ProtocolError:
                case WebExceptionStatus.ConnectionClosed:
                case WebExceptionStatus.SecureChannelFailure:
                case WebExceptionStatus.ServerProtocolViolation:
                case WebExceptionStatus.KeepAliveFailure:
                case WebExceptionStatus.Pending:
                case WebExceptionStatus.Timeout:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                case WebExceptionStatus.UnknownError:
                case WebExceptionStatus.CacheEntryNotFound:
                case WebExceptionStatus.RequestProhibitedByCachePolicy:
                case WebExceptionStatus.RequestProhibitedByProxy:
                    return ErrorClass.TryAgain(TimeSpan.FromMinutes(5));

                default:
                    return ErrorClass.TryAgain(TimeSpan.FromMinutes(10));
            }
        }


        /// <summary>
        /// Success is defined as the absence of an error, so only PostResponse(null) counts as
        /// success.
        /// </summary>
        private class PostResponse
        {
            public readonly ErrorClass Error;
            public bool Success => this.Error == null;

            public PostResponse(ErrorClass error)
            {
                this.Error = error;
            }
        }

        /// <summary>
        /// Fatal errors carry a zero Delay, which UploadLoop never reads because it returns on
        /// them.
        /// </summary>
        private class ErrorClass
        {
            public readonly bool IsRecoverable;
            public readonly TimeSpan Delay;

            public static ErrorClass TryAgain(TimeSpan delay)
            {
                return new ErrorClass(isRecoverable: true, delay);
            }

            public static ErrorClass Fatal()
            {
                return new ErrorClass(isRecoverable: false, default);
            }

            private ErrorClass(bool isRecoverable, TimeSpan delay)
            {
                this.IsRecoverable = isRecoverable;
                this.Delay = delay;
            }
        }

        /// <summary>
        /// Dispose releases only the cancellation source. It neither cancels nor awaits the loop;
        /// StopAsync does that.
        /// </summary>
        public void Dispose()
        {
            this.taskCanceler.Dispose();
        }
    }
}
