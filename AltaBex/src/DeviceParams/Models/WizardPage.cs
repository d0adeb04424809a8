using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;

namespace AltaBex.DeviceParams.Models
{
    /// <summary>
    /// Описание одной страницы мастера и условий перехода.
    /// </summary>
    public class WizardPage
    {
        /// <summary>
        /// Тип страницы настроек канала связи.
        /// </summary>
        public WizardPageTypes PageType { get; set; }

        /// <summary>
        /// Перед уходом со страницы — вызываем Validate.
        /// Если false → остаёмся на той же вкладке.
        /// </summary>
        public Func<Task<bool>> Validate { get; set; } = () => Task.FromResult(true);

        /// <summary>
        /// При переходе на страницу (Next или Prev) сначала вызываем Initialize.
        /// </summary>
        public Action Initialize { get; set; } = () => { };

        public bool Visibility { get; set; } = true;
    }
}
