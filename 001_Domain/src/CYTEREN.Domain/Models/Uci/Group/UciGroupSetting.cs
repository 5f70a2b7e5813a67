/*
 * Mirrors a UCI GroupSetting in a domain object and reports name and logon changes as Rx streams.
 * The constructor and Update share the same copy logic, so later server data refreshes the object
 * in place. Name and IsLoggedOn go through change-checking setters that emit only on a real
 * change, while the ids and phone numbers are simply overwritten.
 */
using de.cyteren.integration.uci.java.v30.types;
using NLog;
using SolvaRia.Utils.Utils;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Models.Uci.Group
{
    public class UciGroupSetting
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        /// <summary>
        /// With a buffer of 1, each new subscriber gets the latest emitted value at once; before
        /// the first change there is nothing to replay.
        /// </summary>
        private readonly ISubject<string> _nameChanged =
            new ReplaySubject<string>(1);
        private readonly ISubject<bool> _isLoggedOnChanged =
            new ReplaySubject<bool>(1);

        internal GroupSetting GroupSetting { get; private set; }

        public string GroupId { get; set; }

        public string LogonId { get; set; }

        public string Name { get; set; }

        public bool IsLoggedOn { get; set; }

        public List<string> PhoneNumbers { get; set; }

        public IObservable<string> NameChanged
        {
            get => _nameChanged.AsObservable();
        }

        public IObservable<bool> IsLoggedOnChanged
        {
            get => _isLoggedOnChanged.AsObservable();
        }

        internal UciGroupSetting(GroupSetting groupSetting)
        {
            GroupSetting = groupSetting;

            // Name starts as null and IsLoggedOn as false, so a first value equal to these emits
            // nothing, and IsLoggedOnChanged stays empty until the flag flips.
            Update(groupSetting);
        }

        internal void Update(GroupSetting groupSetting)
        {
            GroupSetting = groupSetting;
            try
            {
                GroupId = groupSetting.getId();
                LogonId = groupSetting.getLogonId();
                SetName(groupSetting.getName());
                SetIsLoggedOn(groupSetting.isLoggedOn());

                var tempPhoneNumbers = new List<string>();
                var uciPhoneNumbers = groupSetting.getPhoneNumbers();
                if (uciPhoneNumbers != null)
                {
                    for (int i = 0; i < uciPhoneNumbers.size(); i++)
                    {
                        if (uciPhoneNumbers.get(i) is PhoneNumber phoneNumber)
                        {
                            tempPhoneNumbers.Add(phoneNumber.getNumber());
                        }
                    }
                }
                // The list is built separately and assigned last, so a throw inside the loop
                // leaves the previous PhoneNumbers in place. A null UCI list yields an empty list,
                // and items that are not PhoneNumber are skipped.
                PhoneNumbers = tempPhoneNumbers;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        private void SetName(string name)
        {
            if (name == Name)
            {
                return;
            }

            Name = name;
            _nameChanged.OnNext(name);
        }

        private void SetIsLoggedOn(bool isLoggedOn)
        {
            if (isLoggedOn == IsLoggedOn)
            {
                return;
            }

            IsLoggedOn = isLoggedOn;
            _isLoggedOnChanged.OnNext(isLoggedOn);
        }
    }
}
