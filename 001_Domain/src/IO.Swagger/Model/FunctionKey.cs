using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using CYTEREN.Localization;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model {
    [DataContract]
    public partial class FunctionKey : IEquatable<FunctionKey>, IValidatableObject
    {
        /// <summary>
        /// Defines AddressbookRequest
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [TypeConverter(typeof(EnumLocalizationConverter))]
        public enum AddressbookRequestEnum
        {
            /// <summary>
            /// Enum CONTACTLIST for value: CONTACTLIST
            /// </summary>
            [EnumLocalization("EnumAddressbookRequestEnumCONTACTLIST", typeof(LocalizationResource))]
            [EnumMember(Value = "CONTACTLIST")]
            CONTACTLIST = 1,
            
            /// <summary>
            /// Enum CONTACTSEARCH for value: CONTACTSEARCH
            /// </summary>
            [EnumLocalization("EnumAddressbookRequestEnumCONTACTSEARCH", typeof(LocalizationResource))]
            [EnumMember(Value = "CONTACTSEARCH")]
            CONTACTSEARCH = 2
        }
        /// <summary>
        /// Gets or Sets AddressbookRequest
        /// </summary>
        [DataMember(Name="addressbookRequest", EmitDefaultValue=false)]
        public AddressbookRequestEnum? AddressbookRequest { get; set; }
        /// <summary>
        /// Defines CallListRequest
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [TypeConverter(typeof(EnumLocalizationConverter))]
        public enum CallListRequestEnum
        {
            /// <summary>
            /// Enum INCOMING for value: INCOMING
            /// </summary>
            [EnumLocalization("EnumCallListRequestEnumINCOMING", typeof(LocalizationResource))]
            [EnumMember(Value = "INCOMING")]
            INCOMING = 1,
            
            /// <summary>
            /// Enum OUTGOING for value: OUTGOING
            /// </summary>
            [EnumLocalization("EnumCallListRequestEnumOUTGOING", typeof(LocalizationResource))]
            [EnumMember(Value = "OUTGOING")]
            OUTGOING = 2,
            
            /// <summary>
            /// Enum MISSED for value: MISSED
            /// </summary>
            [EnumLocalization("EnumCallListRequestEnumMISSED", typeof(LocalizationResource))]
            [EnumMember(Value = "MISSED")]
            MISSED = 3
        }
        /// <summary>
        /// Gets or Sets CallListRequest
        /// </summary>
        [DataMember(Name="callListRequest", EmitDefaultValue=false)]
        public CallListRequestEnum? CallListRequest { get; set; }
        /// <summary>
        /// Defines ForwardTargetType
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [TypeConverter(typeof(EnumLocalizationConverter))]
        public enum ForwardTargetTypeEnum
        {
            /// <summary>
            /// Enum VOICEMAIL for value: VOICEMAIL
            /// </summary>
            [EnumLocalization("EnumForwardTargetTypeEnumVOICEMAIL", typeof(LocalizationResource))]
            [EnumMember(Value = "VOICEMAIL")]
            VOICEMAIL = 1,
            
            /// <summary>
            /// Enum PHONENUMBER for value: PHONENUMBER
            /// </summary>
            [EnumLocalization("EnumForwardTargetTypeEnumPHONENUMBER", typeof(LocalizationResource))]
            [EnumMember(Value = "PHONENUMBER")]
            PHONENUMBER = 2
        }
        /// <summary>
        /// Gets or Sets ForwardTargetType
        /// </summary>
        [DataMember(Name="forwardTargetType", EmitDefaultValue=false)]
        public ForwardTargetTypeEnum? ForwardTargetType { get; set; }
        /// <summary>
        /// Defines ForwardType
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [TypeConverter(typeof(EnumLocalizationConverter))]
        public enum ForwardTypeEnum
        {
            /// <summary>
            /// Enum ALWAYS for value: ALWAYS
            /// </summary>
            [EnumLocalization("EnumForwardTypeEnumALWAYS", typeof(LocalizationResource))]
            [EnumMember(Value = "ALWAYS")]
            ALWAYS = 1,
            
            /// <summary>
            /// Enum BUSY for value: BUSY
            /// </summary>
            [EnumLocalization("EnumForwardTypeEnumBUSY", typeof(LocalizationResource))]
            [EnumMember(Value = "BUSY")]
            BUSY = 2,
            
            /// <summary>
            /// Enum TIMEOUT for value: TIMEOUT
            /// </summary>
            [EnumLocalization("EnumForwardTypeEnumTIMEOUT", typeof(LocalizationResource))]
            [EnumMember(Value = "TIMEOUT")]
            TIMEOUT = 3
        }
        /// <summary>
        /// Gets or Sets ForwardType
        /// </summary>
        [DataMember(Name="forwardType", EmitDefaultValue=false)]
        public ForwardTypeEnum? ForwardType { get; set; }
        /// <summary>
        /// Defines FunctionKeyType
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [TypeConverter(typeof(EnumLocalizationConverter))]
        public enum FunctionKeyTypeEnum
        {
            /// <summary>
            /// Enum SIGNALNUMBER for value: SIGNALNUMBER
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumSIGNALNUMBER", typeof(LocalizationResource))]
            [EnumMember(Value = "SIGNALNUMBER")]
            SIGNALNUMBER = 1,
            
            /// <summary>
            /// Enum SEPARATOR for value: SEPARATOR
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumSEPARATOR", typeof(LocalizationResource))]
            [EnumMember(Value = "SEPARATOR")]
            SEPARATOR = 2,
            
            /// <summary>
            /// Enum QUICKDIAL for value: QUICKDIAL
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumQUICKDIAL", typeof(LocalizationResource))]
            [EnumMember(Value = "QUICKDIAL")]
            QUICKDIAL = 3,
            
            /// <summary>
            /// Enum PHONEGENERICURL for value: PHONEGENERICURL
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumPHONEGENERICURL", typeof(LocalizationResource))]
            [EnumMember(Value = "PHONEGENERICURL")]
            PHONEGENERICURL = 4,
            
            /// <summary>
            /// Enum PHONEDTMF for value: PHONEDTMF
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumPHONEDTMF", typeof(LocalizationResource))]
            [EnumMember(Value = "PHONEDTMF")]
            PHONEDTMF = 5,
            
            /// <summary>
            /// Enum ADDRESSBOOK for value: ADDRESSBOOK
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumADDRESSBOOK", typeof(LocalizationResource))]
            [EnumMember(Value = "ADDRESSBOOK")]
            ADDRESSBOOK = 6,
            
            /// <summary>
            /// Enum PHONECALLLIST for value: PHONECALLLIST
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumPHONECALLLIST", typeof(LocalizationResource))]
            [EnumMember(Value = "PHONECALLLIST")]
            PHONECALLLIST = 7,
            
            /// <summary>
            /// Enum PARKANDORBIT for value: PARKANDORBIT
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumPARKANDORBIT", typeof(LocalizationResource))]
            [EnumMember(Value = "PARKANDORBIT")]
            PARKANDORBIT = 8,
            
            /// <summary>
            /// Enum MODULEACTIVATION for value: MODULEACTIVATION
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumMODULEACTIVATION", typeof(LocalizationResource))]
            [EnumMember(Value = "MODULEACTIVATION")]
            MODULEACTIVATION = 9,
            
            /// <summary>
            /// Enum GROUPLOGIN for value: GROUPLOGIN
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumGROUPLOGIN", typeof(LocalizationResource))]
            [EnumMember(Value = "GROUPLOGIN")]
            GROUPLOGIN = 10,
            
            /// <summary>
            /// Enum FORWARDNUMBER for value: FORWARDNUMBER
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumFORWARDNUMBER", typeof(LocalizationResource))]
            [EnumMember(Value = "FORWARDNUMBER")]
            FORWARDNUMBER = 11,
            
            /// <summary>
            /// Enum FORWARD for value: FORWARD
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumFORWARD", typeof(LocalizationResource))]
            [EnumMember(Value = "FORWARD")]
            FORWARD = 12,
            
            /// <summary>
            /// Enum DONOTDISTURB for value: DONOTDISTURB
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumDONOTDISTURB", typeof(LocalizationResource))]
            [EnumMember(Value = "DONOTDISTURB")]
            DONOTDISTURB = 13,
            
            /// <summary>
            /// Enum COMPLETIONOFCALLSTOBUSYSUBSCRIBER for value: COMPLETIONOFCALLSTOBUSYSUBSCRIBER
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumCOMPLETIONOFCALLSTOBUSYSUBSCRIBER", typeof(LocalizationResource))]
            [EnumMember(Value = "COMPLETIONOFCALLSTOBUSYSUBSCRIBER")]
            COMPLETIONOFCALLSTOBUSYSUBSCRIBER = 14,
            
            /// <summary>
            /// Enum BUSYLAMPFIELD for value: BUSYLAMPFIELD
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumBUSYLAMPFIELD", typeof(LocalizationResource))]
            [EnumMember(Value = "BUSYLAMPFIELD")]
            BUSYLAMPFIELD = 15,
            
            /// <summary>
            /// Enum FORWARDTOTARGET for value: FORWARDTOTARGET
            /// </summary>
            [EnumLocalization("EnumFunctionKeyTypeEnumFORWARDTOTARGET", typeof(LocalizationResource))]
            [EnumMember(Value = "FORWARDTOTARGET")]
            FORWARDTOTARGET = 16
        }
        /// <summary>
        /// Gets or Sets FunctionKeyType
        /// </summary>
        [DataMember(Name="functionKeyType", EmitDefaultValue=false)]
        public FunctionKeyTypeEnum FunctionKeyType { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionKey" /> class
        /// for JSON deserialization.
        /// </summary>
        [JsonConstructor]
        protected FunctionKey() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionKey" /> class.
        /// </summary>
        /// <param name="accountId">First line of the phone user&#39;s name (usually the first name or first part of the first name).</param>
        /// <param name="activateModuleIds">List of modules that should get switched on/off when this function key gets activated.</param>
        /// <param name="addressBookFolderName">Name of the personal address book that should get opened when this function key gets activated.</param>
        /// <param name="addressbookRequest">addressbookRequest.</param>
        /// <param name="blfAccountId">Links this function key to one of the &#39;/accounts&#39; (blfAccountId).</param>
        /// <param name="callListRequest">callListRequest.</param>
        /// <param name="directCallTargetnumber">Direct call target number.</param>
        /// <param name="displayNumberId">Link to the &#39;/displaynumbers&#39; with the display call number to use.</param>
        /// <param name="dtmf">Send DTMF message via SIP signaling.</param>
        /// <param name="forwardTarget">Forward target number.</param>
        /// <param name="forwardTargetType">forwardTargetType.</param>
        /// <param name="forwardType">forwardType.</param>
        /// <param name="functionKeyType">functionKeyType.</param>
        /// <param name="genericURL">URL that should get opened when the function key is pressed.</param>
        /// <param name="groupIds">List of groups that should get logged into/out (this is a hola next generation feature and link to the &#39;/groups&#39;).</param>
        /// <param name="name">The function key name.</param>
        /// <param name="poNumber">PO number.</param>
        /// <param name="position">Position of the function key.</param>
        /// <param name="redirectNumberIds">List of displaynumbers (redirect numbers, link to the &#39;/displaynumbers&#39;) that should get allowed and use (when this setting was set to true) to call out (Â§authority &#x3D; permitted redirect call numbers).</param>
        public FunctionKey(string accountId = null, List<string> activateModuleIds = null, string addressBookFolderName = null, AddressbookRequestEnum? addressbookRequest = null, int? blfAccountId = null, CallListRequestEnum? callListRequest = null, string directCallTargetnumber = null, int? displayNumberId = null, string dtmf = null, string forwardTarget = null, ForwardTargetTypeEnum? forwardTargetType = null, ForwardTypeEnum? forwardType = null, FunctionKeyTypeEnum functionKeyType = default(FunctionKeyTypeEnum), string genericURL = null, List<int?> groupIds = null, string id = null, string name = null, string poNumber = null, int? position = null, List<int?> redirectNumberIds = null)
        {
            // The constructor stores each argument as given. The lists are not copied, so a caller
            // that later changes its list also changes this object and its Equals result. Every
            // parameter is optional, so any field other than FunctionKeyType may stay null.
            this.AccountId = accountId;
            // FunctionKeyType is the only non-nullable enum. Its parameter defaults to
            // default(FunctionKeyTypeEnum), which is 0 and matches no named member, since the
            // members start at 1. Because EmitDefaultValue is false, Json.NET leaves a 0 value out
            // of the ToJson output.
            this.FunctionKeyType = functionKeyType;
            this.Id = id;
            this.Name = name;
            this.Position = position;
            this.ActivateModuleIds = activateModuleIds;
            this.AddressBookFolderName = addressBookFolderName;
            this.AddressbookRequest = addressbookRequest;
            this.BlfAccountId = blfAccountId;
            this.CallListRequest = callListRequest;
            this.DirectCallTargetnumber = directCallTargetnumber;
            this.DisplayNumberId = displayNumberId;
            this.Dtmf = dtmf;
            this.ForwardTarget = forwardTarget;
            this.ForwardTargetType = forwardTargetType;
            this.ForwardType = forwardType;
            this.GenericURL = genericURL;
            this.GroupIds = groupIds;
            this.PoNumber = poNumber;
            this.RedirectNumberIds = redirectNumberIds;
        }
        
        /// <summary>
        /// First line of the phone user&#39;s name (usually the first name or first part of the first name).
        /// </summary>
        /// <value>First line of the phone user&#39;s name (usually the first name or first part of the first name).</value>
        [DataMember(Name="accountId", EmitDefaultValue=false)]
        public string AccountId { get; set; }
        /// <summary>
        /// List of modules that should get switched on/off when this function key gets activated
        /// </summary>
        /// <value>List of modules that should get switched on/off when this function key gets activated</value>
        [DataMember(Name="activateModuleIds", EmitDefaultValue=false)]
        public List<string> ActivateModuleIds { get; set; }
        /// <summary>
        /// Name of the personal address book that should get opened when this function key gets activated.
        /// </summary>
        /// <value>Name of the personal address book that should get opened when this function key gets activated.</value>
        [DataMember(Name="addressBookFolderName", EmitDefaultValue=false)]
        public string AddressBookFolderName { get; set; }
        /// <summary>
        /// Links this function key to one of the &#39;/accounts&#39; (blfAccountId)
        /// </summary>
        /// <value>Links this function key to one of the &#39;/accounts&#39; (blfAccountId)</value>
        [DataMember(Name="blfAccountId", EmitDefaultValue=false)]
        public int? BlfAccountId { get; set; }
        /// <summary>
        /// Direct call target number
        /// </summary>
        /// <value>Direct call target number</value>
        [DataMember(Name="directCallTargetnumber", EmitDefaultValue=false)]
        public string DirectCallTargetnumber { get; set; }
        /// <summary>
        /// Link to the &#39;/displaynumbers&#39; with the display call number to use
        /// </summary>
        /// <value>Link to the &#39;/displaynumbers&#39; with the display call number to use</value>
        [DataMember(Name="displayNumberId", EmitDefaultValue=false)]
        public int? DisplayNumberId { get; set; }
        /// <summary>
        /// Send DTMF message via SIP signaling
        /// </summary>
        /// <value>Send DTMF message via SIP signaling</value>
        [DataMember(Name="dtmf", EmitDefaultValue=false)]
        public string Dtmf { get; set; }
        /// <summary>
        /// Forward target number
        /// </summary>
        /// <value>Forward target number</value>
        [DataMember(Name="forwardTarget", EmitDefaultValue=false)]
        public string ForwardTarget { get; set; }
        /// <summary>
        /// URL that should get opened when the function key is pressed.
        /// </summary>
        /// <value>URL that should get opened when the function key is pressed.</value>
        [DataMember(Name="genericURL", EmitDefaultValue=false)]
        public string GenericURL { get; set; }
        /// <summary>
        /// List of groups that should get logged into/out (this is a hola next generation feature and link to the &#39;/groups&#39;)
        /// </summary>
        /// <value>List of groups that should get logged into/out (this is a hola next generation feature and link to the &#39;/groups&#39;)</value>
        [DataMember(Name="groupIds", EmitDefaultValue=false)]
        public List<int?> GroupIds { get; set; }
        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public string Id { get; set; }
        /// <summary>
        /// The function key name
        /// </summary>
        /// <value>The function key name</value>
        [DataMember(Name="name", EmitDefaultValue=false)]
        public string Name { get; set; }
        /// <summary>
        /// PO number
        /// </summary>
        /// <value>PO number</value>
        [DataMember(Name="poNumber", EmitDefaultValue=false)]
        public string PoNumber { get; set; }
        /// <summary>
        /// Position of the function key
        /// </summary>
        /// <value>Position of the function key</value>
        [DataMember(Name="position", EmitDefaultValue=false)]
        public int? Position { get; set; }
        /// <summary>
        /// List of displaynumbers (redirect numbers, link to the &#39;/displaynumbers&#39;) that should get allowed and use (when this setting was set to true) to call out (Â§authority &#x3D; permitted redirect call numbers)
        /// </summary>
        /// <value>List of displaynumbers (redirect numbers, link to the &#39;/displaynumbers&#39;) that should get allowed and use (when this setting was set to true) to call out (Â§authority &#x3D; permitted redirect call numbers)</value>
        [DataMember(Name="redirectNumberIds", EmitDefaultValue=false)]
        public List<int?> RedirectNumberIds { get; set; }
        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Null strings and unset nullable values append nothing, which leaves a line such as "
            // Name: " with an empty value. Lists go through their own ToString, which for List<T>
            // gives the type name, not the elements.
            var sb = new StringBuilder();
            sb.Append("class FunctionKey {\n");
            sb.Append("  AccountId: ").Append(AccountId).Append("\n");
            sb.Append("  ActivateModuleIds: ").Append(ActivateModuleIds).Append("\n");
            sb.Append("  AddressBookFolderName: ").Append(AddressBookFolderName).Append("\n");
            sb.Append("  AddressbookRequest: ").Append(AddressbookRequest).Append("\n");
            sb.Append("  BlfAccountId: ").Append(BlfAccountId).Append("\n");
            sb.Append("  CallListRequest: ").Append(CallListRequest).Append("\n");
            sb.Append("  DirectCallTargetnumber: ").Append(DirectCallTargetnumber).Append("\n");
            sb.Append("  DisplayNumberId: ").Append(DisplayNumberId).Append("\n");
            sb.Append("  Dtmf: ").Append(Dtmf).Append("\n");
            sb.Append("  ForwardTarget: ").Append(ForwardTarget).Append("\n");
            sb.Append("  ForwardTargetType: ").Append(ForwardTargetType).Append("\n");
            sb.Append("  ForwardType: ").Append(ForwardType).Append("\n");
            sb.Append("  FunctionKeyType: ").Append(FunctionKeyType).Append("\n");
            sb.Append("  GenericURL: ").Append(GenericURL).Append("\n");
            sb.Append("  GroupIds: ").Append(GroupIds).Append("\n");
            sb.Append("  Id: ").Append(Id).Append("\n");
            sb.Append("  Name: ").Append(Name).Append("\n");
            sb.Append("  PoNumber: ").Append(PoNumber).Append("\n");
            sb.Append("  Position: ").Append(Position).Append("\n");
            sb.Append("  RedirectNumberIds: ").Append(RedirectNumberIds).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Null properties are left out because of EmitDefaultValue false. Enums are written as
            // their EnumMember strings by StringEnumConverter, for example "QUICKDIAL". A Position
            // of 0 is still written, since the default of int? is null, not 0.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // Anything that is not a FunctionKey, including null, becomes null through as, and so
            // compares unequal.
            return this.Equals(input as FunctionKey);
        }

        /// <summary>
        /// Returns true if FunctionKey instances are equal
        /// </summary>
        /// <param name="input">Instance of FunctionKey to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(FunctionKey input)
        {
            // A null argument is never equal. This check also keeps the field reads on input below
            // from throwing.
            if (input == null)
                return false;

            // Fields are compared one at a time, and the chain stops at the first mismatch. For
            // strings and nullable values, the == test covers the case where both are null. String
            // Equals is ordinal and case-sensitive, so "abc" and "ABC" differ. For the three
            // lists, equal means the same instance, or both non-null with SequenceEqual true.
            // Order and duplicates therefore matter: [1, 2] differs from [2, 1] and from [1, 2,
            // 2]. A null list never equals an empty one.
            return 
                (
                    this.AccountId == input.AccountId ||
                    (this.AccountId != null && this.AccountId.Equals(input.AccountId))
                ) && 
                (
                    this.ActivateModuleIds == input.ActivateModuleIds ||
                    this.ActivateModuleIds != null && input.ActivateModuleIds != null &&
                    this.ActivateModuleIds.SequenceEqual(input.ActivateModuleIds)
                ) && 
                (
                    this.AddressBookFolderName == input.AddressBookFolderName ||
                    (this.AddressBookFolderName != null && this.AddressBookFolderName.Equals(input.AddressBookFolderName))
                ) && 
                (
                    this.AddressbookRequest == input.AddressbookRequest ||
                    (this.AddressbookRequest != null && this.AddressbookRequest.Equals(input.AddressbookRequest))
                ) && 
                (
                    this.BlfAccountId == input.BlfAccountId ||
                    (this.BlfAccountId != null && this.BlfAccountId.Equals(input.BlfAccountId))
                ) && 
                (
                    this.CallListRequest == input.CallListRequest ||
                    (this.CallListRequest != null && this.CallListRequest.Equals(input.CallListRequest))
                ) && 
                (
                    this.DirectCallTargetnumber == input.DirectCallTargetnumber ||
                    (this.DirectCallTargetnumber != null && this.DirectCallTargetnumber.Equals(input.DirectCallTargetnumber))
                ) && 
                (
                    this.DisplayNumberId == input.DisplayNumberId ||
                    (this.DisplayNumberId != null && this.DisplayNumberId.Equals(input.DisplayNumberId))
                ) && 
                (
                    this.Dtmf == input.Dtmf ||
                    (this.Dtmf != null && this.Dtmf.Equals(input.Dtmf))
                ) && 
                (
                    this.ForwardTarget == input.ForwardTarget ||
                    (this.ForwardTarget != null && this.ForwardTarget.Equals(input.ForwardTarget))
                ) && 
                (
                    this.ForwardTargetType == input.ForwardTargetType ||
                    (this.ForwardTargetType != null && this.ForwardTargetType.Equals(input.ForwardTargetType))
                ) && 
                (
                    this.ForwardType == input.ForwardType ||
                    (this.ForwardType != null && this.ForwardType.Equals(input.ForwardType))
                ) && 
                (
                    this.FunctionKeyType == input.FunctionKeyType ||
                    this.FunctionKeyType.Equals(input.FunctionKeyType)
                ) && 
                (
                    this.GenericURL == input.GenericURL ||
                    (this.GenericURL != null && this.GenericURL.Equals(input.GenericURL))
                ) && 
                (
                    this.GroupIds == input.GroupIds ||
                    this.GroupIds != null && input.GroupIds != null &&
                    this.GroupIds.SequenceEqual(input.GroupIds)
                ) && 
                (
                    this.Id == input.Id ||
                    (this.Id != null && this.Id.Equals(input.Id))
                ) && 
                (
                    this.Name == input.Name ||
                    (this.Name != null && this.Name.Equals(input.Name))
                ) && 
                (
                    this.PoNumber == input.PoNumber ||
                    (this.PoNumber != null && this.PoNumber.Equals(input.PoNumber))
                ) && 
                (
                    this.Position == input.Position ||
                    (this.Position != null && this.Position.Equals(input.Position))
                ) && 
                (
                    this.RedirectNumberIds == input.RedirectNumberIds ||
                    this.RedirectNumberIds != null && input.RedirectNumberIds != null &&
                    this.RedirectNumberIds.SequenceEqual(input.RedirectNumberIds)
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Every step computes hashCode * 59 + field hash inside unchecked, so wraparound is
            // expected and never throws, even in a checked build. With every field null, the four
            // nullable enums alone take the value 41 → 2419 → 142721 → 8420539 → 496811801. The
            // next multiplication by 59, for FunctionKeyType, passes int.MaxValue and wraps.
            unchecked // Overflow is fine, just wrap
            {
                int hashCode = 41;
                // Null reference fields are skipped entirely, without the *59 step. So an object
                // with only AccountId = "x" and one with only AddressBookFolderName = "x" get the
                // same hash. Equals still tells them apart.
                if (this.AccountId != null)
                    hashCode = hashCode * 59 + this.AccountId.GetHashCode();
                if (this.ActivateModuleIds != null)
                    hashCode = hashCode * 59 + this.ActivateModuleIds.GetHashCode();
                if (this.AddressBookFolderName != null)
                    hashCode = hashCode * 59 + this.AddressBookFolderName.GetHashCode();
                // AddressbookRequest is a nullable enum, so it gets no null check. A Nullable with
                // no value hashes to 0, and the step still multiplies by 59. The same holds for
                // CallListRequest, ForwardTargetType and ForwardType below, so these four fields
                // always shift the hash, whether they are set or not.
                hashCode = hashCode * 59 + this.AddressbookRequest.GetHashCode();
                if (this.BlfAccountId != null)
                    hashCode = hashCode * 59 + this.BlfAccountId.GetHashCode();
                hashCode = hashCode * 59 + this.CallListRequest.GetHashCode();
                if (this.DirectCallTargetnumber != null)
                    hashCode = hashCode * 59 + this.DirectCallTargetnumber.GetHashCode();
                if (this.DisplayNumberId != null)
                    hashCode = hashCode * 59 + this.DisplayNumberId.GetHashCode();
                if (this.Dtmf != null)
                    hashCode = hashCode * 59 + this.Dtmf.GetHashCode();
                if (this.ForwardTarget != null)
                    hashCode = hashCode * 59 + this.ForwardTarget.GetHashCode();
                hashCode = hashCode * 59 + this.ForwardTargetType.GetHashCode();
                hashCode = hashCode * 59 + this.ForwardType.GetHashCode();
                // FunctionKeyType is never null, so it always contributes its own hash.
                hashCode = hashCode * 59 + this.FunctionKeyType.GetHashCode();
                if (this.GenericURL != null)
                    hashCode = hashCode * 59 + this.GenericURL.GetHashCode();
                if (this.GroupIds != null)
                    hashCode = hashCode * 59 + this.GroupIds.GetHashCode();
                if (this.Id != null)
                    hashCode = hashCode * 59 + this.Id.GetHashCode();
                if (this.Name != null)
                    hashCode = hashCode * 59 + this.Name.GetHashCode();
                if (this.PoNumber != null)
                    hashCode = hashCode * 59 + this.PoNumber.GetHashCode();
                if (this.Position != null)
                    hashCode = hashCode * 59 + this.Position.GetHashCode();
                if (this.RedirectNumberIds != null)
                    hashCode = hashCode * 59 + this.RedirectNumberIds.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // The sequence is always empty, so data-annotation validation reports no errors for
            // this object, whatever its field values.
            yield break;
        }
    }
}
