/*
 * Validates a birthday typed as separate year, month and day fields, and enables the accept button
 * only when all three pass. InitializePath looks up the button, the two error labels and the three
 * input fields, so it must run before CheckData, which reads them all. Initialize hands the accept
 * callback to the base dialog and runs one check at once, so the button starts disabled while the
 * fields are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Modal
{
    public class BirthdayInputModal : ModalController
    {
        private Button okButton;
        private Text errormsgYearText;
        private Text errormsgMonthText;
        private InputField year;
        private InputField month;
        private InputField day;

        public override void InitializePath()
        {
            base.InitializePath();
            okButton = modalRect.Find("Buttons/Button_Accept").GetComponent<Button>();
            errormsgYearText = modalRect.Find("Inputs/InputFields_Year/Text_ErrorMessageYear/Text").GetComponent<Text>();
            errormsgMonthText = modalRect.Find("Inputs/InputFields_Month/Text_ErrorMessageMonth/Text").GetComponent<Text>();
            year = modalRect.Find("Inputs/InputFields_Year/InputField").GetComponent<InputField>();
            month = modalRect.Find("Inputs/InputFields_Month/InputField_Month").GetComponent<InputField>();
            day = modalRect.Find("Inputs/InputFields_Month/InputField_Day").GetComponent<InputField>();
        }

        public void Initialize(UnityEngine.Events.UnityAction action)
        {
            base.Initialize(null, null, null, action, null);
            CheckData();
        }

        /// <summary>
        /// Each field is parsed and then range-checked, and any field that fails clears isOk. Month
        /// and day messages share the month label: year 2000, month 13 and an empty day put two
        /// lines under month and disable OK.
        /// </summary>
        public void CheckData()
        {
            bool isOk = true;
            errormsgYearText.text = "";
            errormsgMonthText.text = "";
            int year_int;
            if (int.TryParse(year.text, out year_int))
            {
                // The year must lie between 0 and the device clock's current year, inclusive.
                if (0 > year_int || year_int > DateTime.Now.Year)
                {
                    errormsgYearText.text += "有効な誕生年を入力してください。\n";
                    isOk = false;
                }
            }
            else
            {
                errormsgYearText.text = "誕生年を入力してください。";
                isOk = false;
            }

            int month_int;
            if (int.TryParse(month.text, out month_int))
            {
                if (1 > month_int || month_int > 12)
                {
                    errormsgMonthText.text += "有効な誕生月を入力してください。\n";
                    isOk = false;
                }
            }
            else
            {
                errormsgMonthText.text += "誕生月を入力してください。\n";
                isOk = false;
            }

            int day_int;
            if (int.TryParse(day.text, out day_int))
            {
                if (1 > day_int || day_int > 31)
                {
                    errormsgMonthText.text += "有効な誕生日を入力してください。\n";
                    isOk = false;
                }
            }
            else
            {
                errormsgMonthText.text += "誕生日を入力してください。";
                isOk = false;
            }

            // Each label's parent box is shown only when that label holds text, so a valid row
            // hides its message box.
            errormsgYearText.transform.parent.gameObject.SetActive(!String.IsNullOrEmpty(errormsgYearText.text));
            errormsgMonthText.transform.parent.gameObject.SetActive(!String.IsNullOrEmpty(errormsgMonthText.text));

            okButton.interactable = isOk;
        }
    }
}
