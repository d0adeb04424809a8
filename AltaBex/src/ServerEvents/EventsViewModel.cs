/*
 * Collects log lines for an event view and shows them as EventMessage items in two collections: a
 * capped list of every message and a list filtered by log type and terminal. Add parses each line
 * and puts the result on a concurrent queue. A DispatcherTimer empties that queue on the UI
 * thread, appending to both collections under one lock. Changing either selected filter rebuilds
 * the filtered list through ApplyFilter. The timer drain and ApplyFilter apply the same rule: a
 * selected item whose value is null does not filter.
 */
using AltaBex.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommonClasses.Logger;

namespace AltaBex.ServerEvents
{
    public class EventsViewModel : INotifyPropertyChanged
    {
        private readonly DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// The trim runs only when the count is above 5000, before the new message is added. A list
        /// of 5000 therefore grows to 5001, and from then on each new message removes one and adds
        /// one, so the list holds at most 5001 messages.
        /// </summary>
        private const int maxCount = 5000;
        private ObservableCollection<EventMessage> _logMessages = new ObservableCollection<EventMessage>();
        private ItemData _selectedLogType;
        private ItemData _selectedTerminalID;

        public ObservableCollection<EventMessage> LogMessages
        {
            get => _logMessages;
            set
            {
                _logMessages = value;
                OnPropertyChanged(nameof(LogMessages));
            }
        }

        public ObservableCollection<EventMessage> FilteredLogMessages { get; private set; } = new ObservableCollection<EventMessage>();

        /// <summary>
        /// Interval in milliseconds. The timer is stopped while a drain runs, so this is the pause
        /// between the end of one drain and the next tick.
        /// </summary>
        private int _timeReloadMessage = 300;

        /// <summary>
        /// Add can be called from any thread because it only enqueues here. ProcessQueue is the
        /// only code that dequeues.
        /// </summary>
        private readonly ConcurrentQueue<EventMessage> _messageQueue = new ConcurrentQueue<EventMessage>();
        private readonly object _lockMessages = new object();

        /// <summary>
        /// The first entry has a null value and means "no type filter". The constructor selects it.
        /// </summary>
        public ObservableCollection<ItemData> listFilterTypeLog { get; set; } = new ObservableCollection<ItemData>() {
            new ItemData(){ value = null, description = "Всі дані" },
            new ItemData(){ value = LogType.Info, description = "Інформація" },
            new ItemData(){  value = LogType.Debug, description = "Відлагодження" },
            new ItemData(){  value = LogType.Warning, description = "Попередження" },
            new ItemData(){  value = LogType.Error, description = "Помилка" },
            new ItemData(){ value = LogType.Fatal, description = "Критична помилка" },
        };
        /// <summary>
        /// Starts with only the null "all terminals" entry, and this class never adds to it.
        /// </summary>
        public ObservableCollection<ItemData> listTerminalsId { get; set; } = new ObservableCollection<ItemData>() {
            new ItemData(){ value = null, description = "Всі термінали" }
        };

        public ItemData SelectedLogType 
        {
            get => _selectedLogType;
            set
            {
                _selectedLogType = value;
                OnPropertyChanged(nameof(SelectedLogType));
                ApplyFilter(); // Автоматически фильтруем при изменении
            }
        }

        public ItemData SelectedTerminalID
        {
            get => _selectedTerminalID;
            set
            {
                _selectedTerminalID = value;
                OnPropertyChanged(nameof(SelectedTerminalID));
                ApplyFilter(); // Автоматически фильтруем при изменении
            }
        }

        public EventsViewModel()
        {
            // Sets the backing field rather than the property, so no notification or ApplyFilter
            // runs during construction. The terminal selection stays null, so every terminal is
            // shown.
            _selectedLogType = listFilterTypeLog.FirstOrDefault();

            _dispatcherTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(_timeReloadMessage)
            };
            _dispatcherTimer.Tick += ProcessQueue;
            _dispatcherTimer.Start();
        }

        private async void ProcessQueue(object sender, EventArgs e)
        {
            // Stopped so ticks cannot pile up while the drain awaits below. It is restarted after
            // the drain finishes.
            _dispatcherTimer.Stop();

            await Task.Run(() =>
            {
                while (_messageQueue.TryDequeue(out var logMessage))
                {
                    // The bound ObservableCollections are changed on the dispatcher thread. Invoke
                    // blocks the worker until each message has been applied.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        lock (_lockMessages)
                        {
                            // Управляем ограничением
                            if (_logMessages.Count > maxCount)
                            {
                                // The oldest message leaves the filtered list too.
                                FilteredLogMessages.Remove(_logMessages[0]);
                                // Remove runs before RemoveAt so that index 0 still points to the
                                // oldest message. If that message is not in the filtered list,
                                // Remove does nothing.
                                _logMessages.RemoveAt(0);
                            }

                            // Добавляем в общий список
                            _logMessages.Add(logMessage);

                            // Обновляем фильтрованный список если сообщение подходит под текущий фильтр
                            if (_selectedTerminalID?.value == null) // Все терминали
                            {
                                // For example, with the type filter set to Error and no terminal
                                // selected, a Warning message goes into LogMessages only.
                                if (_selectedLogType?.value == null || (LogType)_selectedLogType.value == logMessage.Type) // Все коды сообщений
                                {
                                    FilteredLogMessages.Add(logMessage);
                                }
                            }
                            else // Выбран терминал
                            {
                                if (logMessage.TerminalId != null)
                                {
                                    // The string TerminalId is compared with the selected value
                                    // through object Equals. A terminal entry matches only if its
                                    // value is an equal string.
                                    if (logMessage.TerminalId.Equals(_selectedTerminalID?.value))
                                    {
                                        if (_selectedLogType?.value == null || (LogType)_selectedLogType.value == logMessage.Type) // Все коды сообщений
                                        {
                                            FilteredLogMessages.Add(logMessage);
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
            });

            // Raised after every drain, even when the queue was empty.
            OnPropertyChanged(nameof(LogMessages));
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Rebuilds the filtered list from scratch out of all retained messages, so it also takes
        /// in messages that arrived under an earlier filter.
        /// </summary>
        private void ApplyFilter()
        {
            lock (_lockMessages)
            {
                FilteredLogMessages.Clear();

                if (_selectedTerminalID?.value == null)
                {
                    // Все терминалы
                    var filtered = _selectedLogType?.value == null
                        ? _logMessages // Все коды событий
                        : _logMessages.Where(log => log.Type == (LogType)_selectedLogType.value);

                    foreach (var log in filtered)
                        FilteredLogMessages.Add(log);
                }
                else
                {
                    // Ищем совпадения по выбранному типу лога и по терминалу
                    var filtered = _selectedLogType?.value == null
                        ? _logMessages.Where(log => log.TerminalId != null && log.TerminalId.Equals(_selectedTerminalID?.value)) // Все коды событий
                        : _logMessages.Where(log =>
                        {
                            // A message with no terminal id never matches a selected terminal,
                            // whatever its type.
                            if (log.TerminalId != null)
                            {
                                if (log.TerminalId.Equals(_selectedTerminalID?.value))
                                    return log.Type == (LogType)_selectedLogType.value;
                            }
                            return false;
                        });

                    foreach (var log in filtered)
                        FilteredLogMessages.Add(log);
                }
            }
        }

        public void Add(LogType type, string message)
        {
            if (!String.IsNullOrEmpty(message))
            {
                lock (_lockMessages)
                {
                    // Matches a line made of a run of digits, dashes, colons and spaces, then " |
                    // [Word] | " and the remaining text. Any other shape takes the else branch
                    // below.
                    var match = Regex.Match(message, @"^(?<date>[\d-:\s]+)\s\|\s\[(?<type>\w+)\]\s\|\s(?<message>.+)$");

                    if (match.Success)
                    {
                        var date = DateTime.Parse(match.Groups["date"].Value);
                        var typeText = match.Groups["type"].Value;
                        var messageText = match.Groups["message"].Value;

                        // The type read from the text replaces the caller's type argument. The
                        // argument is used only when the line does not match.
                        type = CommonClasses.Logger.Console.GetLogType(typeText);

                        var newMessage = new EventMessage
                        {
                            Timestamp = date,
                            Type = type,
                            Message = messageText,
                        };

                        // Вытаскиваем имя терминала
                        try
                        {
                            // The message body may itself have the form "terminal | session |
                            // text". Only the terminal part is kept, and Message still holds the
                            // full body with that prefix.
                            match = Regex.Match(messageText, @"^(?<terminal_id>[\w-]+)\s\|\s(?<session_id>\w+)\s\|\s(?<message>.+)$");
                            if (match.Success)
                            {
                                newMessage.TerminalId = match.Groups["terminal_id"].Value;
                            }
                        }
                        catch (Exception)
                        { }
                        
                        // The message appears in the collections only at the next timer tick, up
                        // to about 300 ms later, plus the time of any drain already running.
                        _messageQueue.Enqueue(newMessage);
                    }
                    else
                    {
                        // An unmatched line keeps the caller's type and the whole raw text. It has
                        // a default Timestamp and no TerminalId, so it is hidden whenever a
                        // terminal is selected.
                        var logMessage = new EventMessage { Type = type, Message = message };
                        _messageQueue.Enqueue(logMessage);
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on the calling thread. A null check skips it when nothing is
        /// subscribed.
        /// </summary>
        protected void OnPropertyChanged(string name)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
