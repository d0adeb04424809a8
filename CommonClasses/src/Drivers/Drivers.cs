/*
 * Resolves the COM ProgID of a payment terminal driver from a device model or protocol, creates
 * that COM object from the ProgID, and asks the update service for an install package path. Driver
 * creation does not throw. CreateDriver first clears the stored error, then records a code and
 * message in the instance and returns null. Callers should read ErrorCode and ErrorMessage after a
 * null result. On Unix-like platforms no COM object is attempted, and null comes back with error
 * code 0.
 */
namespace CommonClasses.Drivers
{
    using System;
    using CommonClasses.SwaggerSchemas.Devices;


    using Serilog;
    using CommonClasses.Routes;


    public class Drivers : IDisposable
    {
        /// <summary>
        /// Set only by the device-model overload of GetDriverName, and only when it returns a
        /// driver name.
        /// </summary>
        private DeviceModel deviceModel;
        /// <summary>
        /// Error codes set by CreateDriver are 0 for no error, 1 when the ProgID has no registered
        /// type, and 9999 when creating the instance threw.
        /// </summary>
        private int error;
        private string errorMsg;
        #region Дані про помилку
        public int ErrorCode
        {
            get
            {
                return error;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMsg;
            }
        }
        #endregion

        /// <summary>
        /// Инициализация класса
        /// </summary>
        public Drivers()
        {
            ErrorDataSet(0, ""); // Сбрасываем все параметры об ошибках
        }

        /// <summary>
        /// Уничтожения драйвара по завершению выполения работы
        /// </summary>
        public void Dispose()
        {

        }

        private void ErrorDataSet(int _error, string _errorMsg)
        {
            error = _error;
            errorMsg = _errorMsg;
        }

        /// <summary>
        /// Compares the numeric PlatformID. 4 is PlatformID.Unix and 6 is PlatformID.MacOSX, so
        /// macOS also counts here, and 128 is accepted as well.
        /// </summary>
        private bool IsLinux()
        {
            int platform = ((int)Environment.OSVersion.Platform);
            return (platform == 4) || (platform == 6) || (platform == 128);
        }

        /// <summary>
        /// Only Ingenico_All yields a ProgID, and deviceType is not consulted. Any other model
        /// returns an empty string and leaves deviceModel unchanged.
        /// </summary>
        public string GetDriverName(DeviceType deviceType, DeviceModel _deviceModel)
        {

            string driverName = string.Empty;

            if (_deviceModel == DeviceModel.Ingenico_All)
            {
                deviceModel = _deviceModel;

                driverName = @"ECRCommX.BPOS1Lib";
            }

            return driverName;
        }

        /// <summary>
        /// Both BPOS variants map to the same COM ProgID. Every other protocol returns an empty
        /// string.
        /// </summary>
        public string GetDriverName(ProtocolType _protocolType)
        {
            string driverName = string.Empty;

            if (_protocolType == ProtocolType.IngenicoBPOS || _protocolType == ProtocolType.BPOS1_NO_CONFIRM)
            {
                driverName = @"ECRCommX.BPOS1Lib";
            }

            return driverName;
        }

        /// <summary>
        /// Создает объект драйвера
        /// </summary>
        public Object CreateDriver(string ComObjectName)
        {
            Log.Information($"Creating driver object \"{ComObjectName}\"");

            // Clearing first keeps an error from an earlier call from being reported alongside a
            // fresh result.
            ErrorDataSet(0, ""); // Сбрасываем все параметры об ошибках

            if (IsLinux())
            {
                return null;
            }
            else
            {
                // The single-argument GetTypeFromProgID returns null instead of throwing when the
                // ProgID is not registered.
                Type driverType = Type.GetTypeFromProgID(ComObjectName);

                if (driverType == null)
                {
                    ErrorDataSet(1, "Driver not register");
                    return null;
                }

                try
                {
                    return Activator.CreateInstance(driverType);
                }
                catch (Exception ex)
                {
                    // Activation failures are recorded instead of rethrown. Execution then falls
                    // through to the final return null.
                    ErrorDataSet(9999, ex.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Загрузка пакетов установки для определенного устройства
        /// </summary>
        public string LoadPackageInstall(DeviceType deviceType, DeviceModel deviceModel)
        {
            string path = "";

            // Device types other than the two handled below stay banks.none, and that name is
            // still sent as the bank segment.
            banks bank = banks.none;

            switch (deviceType)
            {
                case DeviceType.privatbank:
                    {
                        bank = banks.privat_bank;
                        break;
                    }
                case DeviceType.oschadbank:
                    {
                        bank = banks.oschad_bank;
                        break;
                    }
            }

            // The package of route bank/<bank>/terminal_model/<model>, downloaded from the update service
            var route = new Routes { server = "api.update-host.example", service = "update-service" };
            // If the client cannot be created, or the lookup returns null, the result is an empty
            // string rather than null. The enum names from ToString become the bank and model
            // route values.
            if (route.CreateClient())
            {
                path = RouteDrivers.GetInstallPackageOfProtocol(route, bank.ToString(), deviceModel.ToString()) ?? "";
            }

            return path;
        }
    }
}
