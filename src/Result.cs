/*
 * Outcome of one install step: success flag, error flag, message.
 */
namespace SwitchInstaller
{
    class Result
    {
        public bool Succes { get; set; }
        public bool Error { get; set; }
        public string ErrorMessage { get; set; }
    }
}
