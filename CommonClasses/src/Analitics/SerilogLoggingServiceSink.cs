/*
 * Turns Serilog events that carry an EventType property into logging DTOs and queues them in
 * memory. A background task started by the constructor drains that queue about once a second,
 * posting analytics DTOs and error DTOs to two endpoints with token headers. The static client id
 * must be set through SetClientID before Emit(LogEvent) keeps anything, and
 * Emit(LoggingAnaliticsDTO) feeds the same queue directly. Dispose cancels the loop and blocks
 * until it ends.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using CommonClasses.Analitics;
using CommonClasses.AppEnvironment;

namespace CommonClasses.Analitics
{
    internal class SerilogLoggingServiceSink : ILogEventSink, ILogEventEnricher, IDisposable
    {
        #region --Attributes--

        /// <summary>
        /// Built once and handed to PrepareData on every queued DTO, so all DTOs of one sink get
        /// their client info from the same object.
        /// </summary>
        private readonly ClientInfoBaseDTO _loggingClientInfo;
        /// <summary>
        /// Holds LoggingAnaliticsDTO and LoggingErrorDTO objects; SendLogs sends only these two
        /// types, and anything else it dequeues is dropped.
        /// </summary>
        private readonly ConcurrentQueue<Object> _queue = new ConcurrentQueue<Object>();
        /// <summary>
        /// Starts at _maxMessages and is released on each enqueue, each overflow drop and each
        /// send; nothing here waits on it.
        /// </summary>
        private readonly SemaphoreSlim _queueLimiter;
        private readonly Task _SendLogs;
        string _serviceUrl = "https://logging-service.example";
        string _token = "YOUR_LOGGING_SERVICE_TOKEN";
        int _maxMessages = 1000;
        /// <summary>
        /// SendLogs multiplies this by 1000 to get the Task.Delay in milliseconds between drain
        /// passes.
        /// </summary>
        int _repeatTask = 1; //seconds
        /// <summary>
        /// Static, so one value is shared by every instance; while it is blank, Emit(LogEvent)
        /// discards every event.
        /// </summary>
        static string _clientId = string.Empty;

        /// <summary>
        /// Its token stops both the send loop test and the Task.Delay between passes.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        #endregion

        #region --Constructor--
        public SerilogLoggingServiceSink(string url)
        {
            _serviceUrl = url;
            _loggingClientInfo = new ClientInfoBaseDTO();
            // Field initializers run before this body, so _maxMessages already holds 1000 here.
            _queueLimiter = new SemaphoreSlim(this._maxMessages);           

            // The sender loop starts only after _serviceUrl holds the url, so it posts there.
            _SendLogs = Task.Run(async () =>
            {
                await SendLogs(_serviceUrl, _token, cancellationTokenSource.Token);
            });
        }

        public SerilogLoggingServiceSink()
            : this("https://logging-service.example")
        {
        }
        #endregion

        #region --Private funcs--
        /// <summary>
        /// SendLogs catches its own OperationCanceledException, so after Cancel the task ends
        /// normally; any exception Wait rethrows is swallowed so Dispose does not throw.
        /// </summary>
        public void Dispose()
        {
            Logger.Console.Log("Stopping logs send ...", Logger.LogType.Info);

            try
            {
                cancellationTokenSource?.Cancel();
                _SendLogs.Wait();
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Returns false instead of throwing when Release fails, so callers can release without
        /// guarding.
        /// </summary>
        private bool TryLimiterRelease()
        {
            bool result = false;
            try
            {
                _queueLimiter.Release();
                result = true;
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// Overflow: at 1000 queued items the oldest is dropped to make room, so the queue stays
        /// near the limit for both Emits.
        /// </summary>
        private void AddMessage(Object objectDTO)
        {
            // Example: with 1000 items queued, a new item dequeues the oldest and then enqueues
            // itself, leaving 1000; the count check and the queue changes are separate steps, so
            // parallel callers can pass it together.
            if (_queue.Count >= _maxMessages) // Переполнение
            {
                _queue.TryDequeue(out _);
                TryLimiterRelease();
            }

            try
            {
                _queue.Enqueue(objectDTO);
                _queueLimiter.Release();
            }
            catch (Exception) { }
        }
        #endregion

        #region --Public funcs--
        /// <summary>
        /// One id for every sink of the process; ServerConfig.client sets it.
        /// </summary>
        public static void SetClientID(string clientId)
        {
            _clientId = clientId;
        }

        /// <summary>
        /// Add additional data to log
        /// </summary>        
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // Replaces EventData with a property the factory builds from its current value, asking
            // for destructuring; events without EventData are left untouched.
            if (logEvent.Properties.TryGetValue("EventData", out var eventDataProperty))
            {
                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("EventData", eventDataProperty, true));
            }
        }
        #endregion

        /// <summary>
        /// Отправка сообщений в очередь для логгінгу
        /// </summary>        
        public void Emit(LogEvent logEvent)
        {
            if (string.IsNullOrWhiteSpace(_clientId)) 
                return;

            AnalyticEvents eventType = AnalyticEvents.None;
            if (logEvent.Properties.TryGetValue("EventType", out var eventTypeProperty))
            {
                // If parsing fails, TryParse sets eventType to its default, None, so the event is
                // dropped on the next line.
                Enum.TryParse(eventTypeProperty.ToString(), out eventType);
            }
            if (eventType == AnalyticEvents.None) return;
            
            string eventData = null; 
            if (logEvent.Properties.TryGetValue("EventData", out var eventDataProperty))
            {
                // A scalar gives its text; a structured value (logged with @) gives its JSON,
                // without null members, as the serialized payloads come.
                if (eventDataProperty is ScalarValue scalar)
                {
                    eventData = scalar.Value?.ToString();
                }
                else
                {
                    var json = new StringWriter();
                    new JsonValueFormatter().Format(eventDataProperty, json);
                    // JsonValueFormatter writes a structured, sequence or dictionary value as an
                    // object or array, both of which parse to a JContainer.
                    var token = (JContainer)JToken.Parse(json.ToString());
                    // ToList collects the null properties first, since removing them while
                    // Descendants is still being enumerated would break the enumeration.
                    foreach (var empty in token.Descendants().OfType<JProperty>().Where(p => p.Value.Type == JTokenType.Null).ToList())
                        empty.Remove();
                    eventData = token.ToString(Formatting.None);
                }
            }            

            Object objectDTO = null;
            // Information maps to analytics by event type; Error and Fatal give an error-level
            // DTO; Verbose, Debug and Warning give a Warning or Debug DTO; any other level leaves
            // objectDTO null.
            switch (logEvent.Level)
            {
                case LogEventLevel.Information:
                    switch (eventType)
                    {
                        case AnalyticEvents.App_start:
                        case AnalyticEvents.App_stop:
                        case AnalyticEvents.App_restart:
                            objectDTO = new LoggingAnaliticsDTO(_clientId);
                            break;

                        case AnalyticEvents.Purchase:
                        case AnalyticEvents.Refund:                            
                            // Purchase and Refund carry the event data as a bank transaction; with
                            // no data the field stays null.
                            objectDTO = new LoggingAnaliticsDTO(_clientId)
                            {                                
                                bank_transaction = string.IsNullOrWhiteSpace(eventData)
                                    ? null
                                    : JsonConvert.DeserializeObject<BankTransactionDTO>(eventData),
                            };
                            break;

                        case AnalyticEvents.Devices:
                            // With no data the devices field gets an empty array, not null.
                            objectDTO = new LoggingAnaliticsDTO(_clientId)
                            {
                                devices = string.IsNullOrWhiteSpace(eventData)
                                    ? Array.Empty<DeviceDTOExtended>()
                                    : JsonConvert.DeserializeObject<DeviceDTOExtended[]>(eventData),
                            };
                            break;

                        default:
                            // Remaining types, such as Client_info, Add_devices and Del_devices:
                            // without data the rendered message is sent as an info-level entry;
                            // with data the whole DTO comes from the JSON, so its client_id is
                            // whatever the JSON holds.
                            if (string.IsNullOrWhiteSpace(eventData))
                            {
                                objectDTO = new LoggingErrorDTO(_clientId)
                                {
                                    log_level = LogLevel.Info,
                                    event_message = logEvent.RenderMessage()
                                };
                            }
                            else
                            {
                                objectDTO = JsonConvert.DeserializeObject<LoggingAnaliticsDTO>(eventData);
                            }
                            break;
                    }
                    break;

                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                    objectDTO = new LoggingErrorDTO(_clientId)
                    {
                        log_level = LogLevel.Error,
                        event_message = logEvent.RenderMessage()
                    };
                    break;
                case LogEventLevel.Verbose:
                case LogEventLevel.Debug:
                case LogEventLevel.Warning:                
                    objectDTO = new LoggingErrorDTO(_clientId)
                    {
                        log_level = logEvent.Level == LogEventLevel.Warning ? LogLevel.Warning: LogLevel.Debug,
                        event_message = logEvent.RenderMessage()
                    };
                    break;
            }
            // Reached with null when deserialization yields null, for example when the data is the
            // JSON literal null.
            if (objectDTO == null) 
                return;

            var loggingBaseDTO = objectDTO as LoggingBaseDTO;
            if (loggingBaseDTO.client_info == null) 
                loggingBaseDTO.client_info = new ClientInfoDTO();

            loggingBaseDTO.client_info.PrepareData(this._loggingClientInfo);
            // Example: App_start gives "app_start".
            loggingBaseDTO.event_name = eventType.ToString().ToLower();
            // Milliseconds times 1000 gives microseconds: 1,500 ms since the epoch becomes
            // 1,500,000.
            loggingBaseDTO.event_date = logEvent.Timestamp.ToUnixTimeMilliseconds() * 1000;
            
            AddMessage(objectDTO);
        }

        /// <summary>
        /// Отправка сообщений в очередь для статистики
        /// </summary>        
        public void Emit(LoggingAnaliticsDTO analiticsDTO) 
        {
            // Skips the client id and event type checks of the other Emit and leaves event_name
            // and event_date as the caller set them.
            if (analiticsDTO == null) return;

            if (analiticsDTO.client_info == null)
                analiticsDTO.client_info = new ClientInfoDTO();

            analiticsDTO.client_info.PrepareData(this._loggingClientInfo);

            AddMessage(analiticsDTO);
        }

        async Task SendLogs(string serviceUrl, string token, CancellationToken cancellationToken)
        {
            // With a blank url the loop never starts, so the queue only fills and drops its oldest
            // items at the limit.
            if (string.IsNullOrWhiteSpace(serviceUrl)) 
                return;

            string service = "paylink";
            // One client serves every request for the life of the loop.
            HttpClient httpClient = new HttpClient();

            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            httpClient.DefaultRequestHeaders.Add("X-Access-Token", token);
            httpClient.DefaultRequestHeaders.Add("X-Service", service);
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {                    
                    // A pass starts only if something is queued; it then takes items until the
                    // queue empties, a send throws, or the first requeued item comes back round.
                    bool RunSendMessage = _queue.Count > 0;
                    // Marks the first item requeued during this pass; meeting it again means every
                    // other item has had one try.
                    Object firstEvent = null;
                    while (RunSendMessage)
                    {
                        HttpResponseMessage response = null;
                        if (_queue.TryDequeue(out var objectDTO) && objectDTO != null)
                        {
                            if (firstEvent != objectDTO)
                            {
                                bool success = false;

                                HttpRequestMessage request;
                                switch (objectDTO)
                                {
                                    case LoggingAnaliticsDTO analiticsDTO:
                                        request = new HttpRequestMessage(
                                            HttpMethod.Post,
                                            serviceUrl + "/api/v1/logging/analytics");
                                        // Fills in the shared client id only when the DTO has
                                        // none, so an id taken from deserialized JSON is kept.
                                        if (analiticsDTO.client_id == null)
                                            analiticsDTO.client_id = _clientId;
                                        break;

                                    case LoggingErrorDTO errorDTO:
                                        request = new HttpRequestMessage(
                                            HttpMethod.Post,
                                            serviceUrl + "/api/v1/logging/errors");
                                        // Example: LogLevel.Warning is sent as "warning".
                                        request.Headers.Add("X-Log-Level", errorDTO.log_level.ToString().ToLower());
                                        if (errorDTO.client_id == null)
                                            errorDTO.client_id = _clientId;
                                        break;

                                    default:
                                        request = null;
                                        break;
                                }
                                
                                if (request != null)
                                {
                                    request.Headers.Add("Accept", "application/json");
                                    request.Headers.Add("X-Access-Token", token);
                                    request.Headers.Add("X-Service", service);

                                    try
                                    {
                                        var json = JsonConvert.SerializeObject(objectDTO);
                                        var content = new StringContent(json, Encoding.UTF8, "application/json");

                                        request.Content = content;
                                        // No cancellation token is passed, so Dispose's Wait also
                                        // waits for a request already in flight.
                                        response = await httpClient.SendAsync(request);
                                        success = response.IsSuccessStatusCode;
                                        // A non-success status is counted as success too, so such
                                        // an item is not requeued.
                                        if (!success)
                                        {
                                            success = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Ends the pass after this item; success stays false, so
                                        // the item is requeued below.
                                        RunSendMessage = false;
                                    }

                                    if (success)
                                    {
                                        TryLimiterRelease();
                                    }
                                    else // Пробуем выкинуть то, что не получилось отправить
                                    {                                    
                                        if (firstEvent == null)
                                            firstEvent = objectDTO;

                                        // Requeued at the tail, behind newer items, to be tried
                                        // again later.
                                        _queue.Enqueue(objectDTO);
                                    }
                                }
                            }
                            else
                            {
                                // The first requeued item came back, so it goes to the tail again
                                // and retries wait for the next pass after the delay.
                                _queue.Enqueue(objectDTO);
                                RunSendMessage = false;
                            }
                        }
                        else if (_queue.Count == 0)
                            RunSendMessage = false;

                        objectDTO = null;
                    }

                    firstEvent = null;
                    // On cancel, Task.Delay throws TaskCanceledException, an
                    // OperationCanceledException, which ends the loop through the catch below.
                    await Task.Delay(this._repeatTask * 1000, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Stop while
            }
            catch (Exception) { }
        }
    }
}
