/*
 * Builds a three-wheel month, day and year picker and keeps the day wheel valid for the chosen
 * month and year. Awake clones hidden templates into item lists: 12 months, days 1 to 31, and one
 * item per year from earliestYear through the current year. Start then uses a delayed coroutine to
 * scroll the wheels to January 1, 2000. The public SetMonth, SetDay and SetYear methods record the
 * selection by item index or name, refresh the month's day count, and scroll the day wheel back
 * when it sits past the month's end. SaveDate formats the selection as text, parses it and stores
 * it in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvviVan
{
    public class DatePicker : MonoBehaviour
    {
        public Picker.PickerScrollRect monthPicker;
        public Picker.PickerScrollRect dayPicker;
        public Picker.PickerScrollRect yearPicker;
        public GameObject monthContainer;
        public GameObject dateContainer;
        public GameObject yearContainer;
        public GameObject monthTemplate;
        public GameObject dateTemplate;
        public GameObject yearTemplate;
        /// <summary>
        /// First year offered; _yearItems[i] holds year earliestYear + i, and SetDate and
        /// Initialize rely on this when computing indices.
        /// </summary>
        private int earliestYear = 1900;

        private int _currentMonthIndex;
        private int _currentDateIndex;
        /// <summary>
        /// 1-based day number, always _currentDateIndex + 1, which SaveDate writes into the date
        /// text.
        /// </summary>
        private int _currentDate;
        private int _currentYear;

        private List<GameObject> _monthItems = new List<GameObject>();
        private List<GameObject> _dayItems = new List<GameObject>();
        private List<GameObject> _yearItems = new List<GameObject>();

        /// <summary>
        /// Day count of the selected month; EnforceDay treats a day index at or above it as out of
        /// range.
        /// </summary>
        private int _numberOfDays = 31;
        private string _currentMonth = string.Empty;
        private bool _initialized = false;

		void Awake()
		{
			// The templates stay hidden so only their clones show; each clone is activated after
			// its text is set.
			monthTemplate.SetActive(false);
			dateTemplate.SetActive(false);
			yearTemplate.SetActive(false);

            // Create all the months
			for(int i=0; i<12; i++)
            {
                string monthName = string.Empty;
                switch(i)
                {
                    case 0:     monthName = "January"; break;
                    case 1:     monthName = "February"; break;
                    case 2:     monthName = "March"; break;
                    case 3:     monthName = "April"; break;
                    case 4:     monthName = "May"; break;
                    case 5:     monthName = "June"; break;
                    case 6:     monthName = "July"; break;
                    case 7:     monthName = "August"; break;
                    case 8:     monthName = "September"; break;
                    case 9:     monthName = "October"; break;
                    case 10:    monthName = "November"; break;
                    case 11:    monthName = "December"; break;
                }

                // Every Text under the clone gets the month name, and the clone's object name is
                // set to it too; SetMonth copies that name into _currentMonth for SaveDate.
                GameObject tempMonth = Instantiate(monthTemplate, monthContainer.transform);
                Text[] descendants = tempMonth.GetComponentsInChildren<Text>();
                foreach(Text t in descendants)
                {
                    t.text = monthName;
                }

                _monthItems.Add(tempMonth);
                tempMonth.name = monthName;
                tempMonth.SetActive(true);
            }

            // Create up until 31
            for(int i=0; i<31; i++)
            {
                if( i < _dayItems.Count)
                {
                    continue;
                }
                string dayName = (i+1).ToString();
                GameObject tempDate = Instantiate(dateTemplate, dateContainer.transform);
                Text[] descendants = tempDate.GetComponentsInChildren<Text>();
                foreach(Text t in descendants)
                {
                    t.text = dayName;
                }

                _dayItems.Add(tempDate);
                tempDate.name = dayName;
                tempDate.SetActive(true);
            }
            
            // The upper bound is inclusive, so the list has current year - earliestYear + 1 items.
            int latestYear = System.DateTime.Today.Year;
            for(int i=earliestYear; i<=latestYear; i++)
            {
                string yearName = i.ToString();
                GameObject tempYear = Instantiate(yearTemplate, yearContainer.transform);
                Text[] descendants = tempYear.GetComponentsInChildren<Text>();
                foreach(Text t in descendants)
                {
                    t.text = yearName;
                }

                _yearItems.Add(tempYear);
                tempYear.name = yearName;
                tempYear.SetActive(true);
            }
		}

        void Start()
        {
            StartCoroutine(Initialize());
        }

        IEnumerator Initialize()
        {
            // The first scroll waits 0.1 s after Start, and a second 0.1 s wait follows before
            // _initialized is set, so OnScrollChanged ignores scroll changes throughout that
            // window.
            yield return new WaitForSeconds(0.1f);

            Picker.PickerItem firstMonth = _monthItems[0].GetComponent<Picker.PickerItem>();
            monthPicker.ScrollTo(firstMonth, true);
            Picker.PickerItem firstDay = _dayItems[0].GetComponent<Picker.PickerItem>();
            dayPicker.ScrollTo(firstDay, true);
            // Index 100 is year 2000 because index 0 is earliestYear, 1900.
            Picker.PickerItem year2000 = _yearItems[100].GetComponent<Picker.PickerItem>();
            yearPicker.ScrollTo(year2000, true);

            yield return new WaitForSeconds(0.1f);

            _initialized = true;
        }

        public void SetDaysInMonth()
        {
            // Months are 0-based here; case 1 is February, whose length of 29 or 28 depends on
            // whether _currentYear is a leap year.
            switch(_currentMonthIndex)
            {
                case 0:
                case 2:
                case 4:
                case 6:
                case 7:
                case 9:
                case 11:
                    _numberOfDays = 31;
                    break;
                case 3:
                case 5:
                case 8:
                case 10:
                    _numberOfDays = 30;
                    break;
                case 1:
                    // Feb
                    if (System.DateTime.IsLeapYear(_currentYear))
                        _numberOfDays = 29;
                    else
                        _numberOfDays = 28;
                    break;
            }

            // Get days 28 - 31 and set the names
            for (int i = 27; i < 31; i++)
            {
                // Only items 27 to 30 (days 28 to 31) differ between months. Items past the day
                // count keep their place in the wheel but show empty text; a non-leap February (28
                // days) blanks items 28, 29 and 30.
                Text[] descendants = _dayItems[i].GetComponentsInChildren<Text>();
                foreach (Text t in descendants)
                {
                    if (i < _numberOfDays)
                        t.text = (i + 1).ToString();
                    else
                        t.text = string.Empty;
                }
            } 
        }

        void EnforceDay()
        {
            // Acts only when the selected day lies past the month's last day. Clamping to
            // _numberOfDays - 1 picks the last valid day; for example, index 30 (day 31) in April
            // (30 days) scrolls to index 29, day 30.
            if(_currentDateIndex >= _numberOfDays && dayPicker != null)
            {
                // enforce the day
                Picker.PickerItem dayToReplace = _dayItems[Mathf.Clamp(_currentDateIndex, 0, _numberOfDays-1)].GetComponent<Picker.PickerItem>();
                dayPicker.ScrollTo(dayToReplace, false);
            }
        }

        public void OnScrollChanged()
        {
            // Until Initialize finishes, scroll changes have no effect.
            if(!_initialized) return;

            EnforceDay();
        }

        public void SetDate(System.DateTime date)
        {
            // date.Year must lie between earliestYear and the current year, since only those years
            // have items; month and day become 0-based indices by subtracting 1. A wheel is
            // skipped when its picker reference is null.
            if(yearPicker != null)
            {
                Picker.PickerItem yearToSet = _yearItems[date.Year - earliestYear].GetComponent<Picker.PickerItem>();
                yearPicker.ScrollTo(yearToSet, true);
            }
            
            if(monthPicker != null)
            {
                Picker.PickerItem monthToSet = _monthItems[date.Month-1].GetComponent<Picker.PickerItem>();
                monthPicker.ScrollTo(monthToSet, true);
            }

            if(dayPicker != null)
            {
                Picker.PickerItem dayToSet = _dayItems[date.Day-1].GetComponent<Picker.PickerItem>();
                dayPicker.ScrollTo(dayToSet, true);
            }
        }

        public void SetMonth(GameObject item)
        {
            // IndexOf gives the 0-based month, or -1 for an item that is not in the list. The day
            // count is refreshed before EnforceDay so the check uses the new month.
            _currentMonthIndex = _monthItems.IndexOf(item);
            _currentMonth = item.name;            
            SetDaysInMonth();
            EnforceDay();
        }

        public void SetDay(GameObject item)
        {
            // An item that is not in the list gives index -1 and day 0; otherwise EnforceDay pulls
            // the day back if it lies beyond the month.
            _currentDateIndex = _dayItems.IndexOf(item);
            _currentDate = _currentDateIndex + 1;
            EnforceDay();
        }

        public void SetYear(GameObject item)
        {
            // Awake names each year item after its year, so the name parses back to that year.
            _currentYear = int.Parse(item.name);
            
            // Accomodate for leap year
            if(_currentMonthIndex == 1)
            {
                SetDaysInMonth();
            }

            // EnforceDay runs on every year change, so leaving a leap year with February 29
            // selected moves the day wheel to the 28th.
            EnforceDay();
        }

        public void SaveDate(string playerPrefName)
        {
            // Builds text such as "March 5, 2000" from the month's object name, the day and the
            // year, and parses it with the invariant culture; the parsed DateTime is then stored
            // as a string.
            string dateString = string.Format("{0} {1}, {2}", _currentMonth, _currentDate, _currentYear);
            System.DateTime date = System.DateTime.Parse(dateString, System.Globalization.CultureInfo.InvariantCulture);
            PlayerPrefs.SetString(playerPrefName, date.ToString());
        }
    }
}
