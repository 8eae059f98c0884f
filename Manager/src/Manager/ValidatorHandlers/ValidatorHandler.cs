/*
 * Drives a bill validator through one shared static BillValidator, so Init must run before Search
 * or Connect. Called earlier, they dereference a null Validator and return that
 * NullReferenceException as a failure result. Search stores a port on the shared instance and
 * Connect reuses it. BillValidator attaches to the device's NoteStacked event and re-raises each
 * note on Stacked. Search and Connect report errors as ValidatorResult with a Turkish message
 * instead of throwing.
 */
using SelfUI.Handlers;
using Stubs.Payments;
using System;
using System.Linq;

namespace Manager.ValidatorHandlers
{
    /// <summary>
    /// Init creates the validator, Search finds its port, Connect opens it and lets it take notes,
    /// Disconnect closes it. Each stacked note raises Validator.Stacked with its value.
    /// </summary>
    public static class ValidatorHandler
    {
        public static BillValidator Validator { get; set; }

        [LogAspect]
        public static void Init()
        {
            Validator = new BillValidator();
        }

        [LogAspect]
        public static ValidatorResult Search()
        {
            try
            {
                // FirstOrDefault yields null on an empty list, which the check below turns into a
                // not-found result; with several devices only the first port is used.
                string port = BillValidatorDevice.Find().FirstOrDefault();
                if (port == null)
                    return new ValidatorResult { Success = false, Message = "Para kabul cihazı bulunamadı." };

                // Kept on the shared Validator, so a later Connect skips the search and opens this
                // port directly.
                Validator.PortName = port;
                return new ValidatorResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ValidatorResult { Success = false, Message = $"Para kabul cihazı aranırken hata oluştu: {ex.Message}" };
            }
        }

        [LogAspect]
        public static ValidatorResult Connect()
        {
            try
            {
                // A validator not found at start is searched for again.
                if (string.IsNullOrEmpty(Validator.PortName))
                {
                    ValidatorResult searchResult = Search();
                    if (!searchResult.Success)
                        return searchResult;
                }

                // If the device's Open or Enable throws, _device stays assigned and subscribed, so
                // the next Close still unhooks and releases it.
                Validator.Open();
                return new ValidatorResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ValidatorResult { Success = false, Message = $"Para kabul cihazına bağlanılamadı: {ex.Message}" };
            }
        }

        [LogAspect]
        public static void Disconnect()
        {
            // The null-conditional lets Disconnect run before Init without throwing.
            Validator?.Close();
        }
    }

    public class BillValidator
    {
        public event EventHandler<double> Stacked;

        internal string PortName { get; set; }
        private BillValidatorDevice _device;

        internal void Open()
        {
            // Closing first unhooks and releases any earlier device, so repeated Open calls keep
            // one subscription and one open port.
            Close();
            _device = BillValidatorDevice.At(PortName);
            // The handler is attached before the device is opened and enabled, so a note stacked
            // straight after Enable is already reported.
            _device.NoteStacked += OnNoteStacked;
            _device.Open();
            _device.Enable();
        }

        internal void Close()
        {
            if (_device == null)
                return;
            // Unsubscribing before closing keeps a late event from the old device from reaching
            // Stacked.
            _device.NoteStacked -= OnNoteStacked;
            _device.Close();
            _device = null;
        }

        /// <summary>
        /// Re-raises with this BillValidator as sender, so Stacked subscribers never see the device
        /// object, only the note value.
        /// </summary>
        private void OnNoteStacked(object sender, double value)
        {
            Stacked?.Invoke(this, value);
        }
    }

    public class ValidatorResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
