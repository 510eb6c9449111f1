// Mumble's protocol messages, written from Mumble.proto (mumble-voip/mumble src/Mumble.proto) in the style of
// protobuf-net's protogen: optional fields carry a <name>Specified flag. Only the messages CollabCx uses.
// Field numbers are Mumble.proto's; fields not listed here are skipped when read.
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace MumbleProto
{
    [ProtoContract(Name = "Version")]
    public partial class Version
    {
        /// <summary>
        /// Each optional scalar is kept nullable: null means absent from the wire, and the public
        /// getter turns null into the type's default, so an absent version reads as 0 and only
        /// versionSpecified tells it from a sent 0.
        /// </summary>
        private uint? _version;
        /// <summary>
        /// DataFormat.TwosComplement gives the standard varint for this uint: a version of 300
        /// (0x12C) is written as the two bytes AC 02.
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name = "version", DataFormat = DataFormat.TwosComplement)]
        public uint version { get { return _version ?? default(uint); } set { _version = value; } }
        /// <summary>
        /// Setter trace: true while _version is null stores version, which reads 0, so the field
        /// becomes a sent 0; false while set stores null; setting the state it already has changes
        /// nothing.
        /// </summary>
        public bool versionSpecified { get { return _version != null; } set { if (value == (_version == null)) _version = value ? version : (uint?)null; } }
        /// <summary>
        /// protobuf-net calls ShouldSerialize&lt;member&gt; before writing the member and skips it
        /// on false, so an unset version is left out of the message rather than written as 0.
        /// </summary>
        private bool ShouldSerializeversion() { return versionSpecified; }
        /// <summary>
        /// Makes the field absent again, the same as setting versionSpecified to false.
        /// </summary>
        private void Resetversion() { versionSpecified = false; }

        private string _release;
        /// <summary>
        /// Strings are written as a length followed by their UTF-8 bytes under field number 2.
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name = "release")]
        public string release { get { return _release; } set { _release = value; } }
        /// <summary>
        /// For a reference field the same setter cannot mark a null value present: true while
        /// _release is null stores release, which is itself null, so releaseSpecified stays false
        /// until a string is assigned.
        /// </summary>
        public bool releaseSpecified { get { return _release != null; } set { if (value == (_release == null)) _release = value ? release : (string)null; } }
        private bool ShouldSerializerelease() { return releaseSpecified; }
        private void Resetrelease() { releaseSpecified = false; }

        private string _os;
        [ProtoMember(3, IsRequired = false, Name = "os")]
        public string os { get { return _os; } set { _os = value; } }
        public bool osSpecified { get { return _os != null; } set { if (value == (_os == null)) _os = value ? os : (string)null; } }
        private bool ShouldSerializeos() { return osSpecified; }
        private void Resetos() { osSpecified = false; }

        private string _os_version;
        /// <summary>
        /// The protobuf field number identifies each field on the wire and Name is only its schema
        /// name; reordering these members does not change the encoding, changing a number does.
        /// </summary>
        [ProtoMember(4, IsRequired = false, Name = "os_version")]
        public string os_version { get { return _os_version; } set { _os_version = value; } }
        public bool os_versionSpecified { get { return _os_version != null; } set { if (value == (_os_version == null)) _os_version = value ? os_version : (string)null; } }
        private bool ShouldSerializeos_version() { return os_versionSpecified; }
        private void Resetos_version() { os_versionSpecified = false; }
    }

    [ProtoContract(Name = "UDPTunnel")]
    public partial class UDPTunnel
    {
        /// <summary>
        /// IsRequired makes protobuf-net write this member even when it would otherwise be skipped
        /// as a default; CollabSocket frames a UDPTunnel's bytes directly instead of serializing
        /// this class.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = "packet")]
        public byte[] packet { get; set; }
    }

    [ProtoContract(Name = "Authenticate")]
    public partial class Authenticate
    {
        /// <summary>
        /// Strings use the same pattern without a nullable wrapper: null is the absent state, so an
        /// empty string counts as specified and is written as a zero-length field.
        /// </summary>
        private string _username;
        [ProtoMember(1, IsRequired = false, Name = "username")]
        public string username { get { return _username; } set { _username = value; } }
        /// <summary>
        /// username and password are independent; either can be sent without the other, and an
        /// unset one is left out.
        /// </summary>
        public bool usernameSpecified { get { return _username != null; } set { if (value == (_username == null)) _username = value ? username : (string)null; } }
        private bool ShouldSerializeusername() { return usernameSpecified; }
        private void Resetusername() { usernameSpecified = false; }

        private string _password;
        [ProtoMember(2, IsRequired = false, Name = "password")]
        public string password { get { return _password; } set { _password = value; } }
        public bool passwordSpecified { get { return _password != null; } set { if (value == (_password == null)) _password = value ? password : (string)null; } }
        private bool ShouldSerializepassword() { return passwordSpecified; }
        private void Resetpassword() { passwordSpecified = false; }

        /// <summary>
        /// Repeated fields are read-only list properties; deserialization adds to the existing list
        /// and an empty list writes nothing, so these have no Specified flag.
        /// </summary>
        [ProtoMember(3, Name = "tokens")]
        public List<string> tokens { get { return _tokens; } }
        private readonly List<string> _tokens = new List<string>();

        /// <summary>
        /// TwosComplement is protobuf-net's plain varint rather than ZigZag; the list is not marked
        /// packed, so each entry is written as its own field-4 varint.
        /// </summary>
        [ProtoMember(4, Name = "celt_versions", DataFormat = DataFormat.TwosComplement)]
        public List<int> celt_versions { get { return _celt_versions; } }
        private readonly List<int> _celt_versions = new List<int>();

        private bool? _opus;
        /// <summary>
        /// A bool absent on the wire reads false through the getter; opusSpecified tells that apart
        /// from a sent false.
        /// </summary>
        [ProtoMember(5, IsRequired = false, Name = "opus")]
        public bool opus { get { return _opus ?? default(bool); } set { _opus = value; } }
        public bool opusSpecified { get { return _opus != null; } set { if (value == (_opus == null)) _opus = value ? opus : (bool?)null; } }
        private bool ShouldSerializeopus() { return opusSpecified; }
        private void Resetopus() { opusSpecified = false; }
    }

    [ProtoContract(Name = "Ping")]
    public partial class Ping
    {
        /// <summary>
        /// The timestamp is a 64-bit unsigned varint; the getter gives 0 when the field was not
        /// sent.
        /// </summary>
        private ulong? _timestamp;
        [ProtoMember(1, IsRequired = false, Name = "timestamp", DataFormat = DataFormat.TwosComplement)]
        public ulong timestamp { get { return _timestamp ?? default(ulong); } set { _timestamp = value; } }
        public bool timestampSpecified { get { return _timestamp != null; } set { if (value == (_timestamp == null)) _timestamp = value ? timestamp : (ulong?)null; } }
        private bool ShouldSerializetimestamp() { return timestampSpecified; }
        private void Resettimestamp() { timestampSpecified = false; }

        /// <summary>
        /// good, late, lost and resync are separate uint counters; each is sent or left out on its
        /// own.
        /// </summary>
        private uint? _good;
        [ProtoMember(2, IsRequired = false, Name = "good", DataFormat = DataFormat.TwosComplement)]
        public uint good { get { return _good ?? default(uint); } set { _good = value; } }
        public bool goodSpecified { get { return _good != null; } set { if (value == (_good == null)) _good = value ? good : (uint?)null; } }
        private bool ShouldSerializegood() { return goodSpecified; }
        private void Resetgood() { goodSpecified = false; }

        /// <summary>
        /// An absent late, lost or resync reads 0, and ShouldSerialize keeps each out of an
        /// outgoing Ping until a value is assigned.
        /// </summary>
        private uint? _late;
        [ProtoMember(3, IsRequired = false, Name = "late", DataFormat = DataFormat.TwosComplement)]
        public uint late { get { return _late ?? default(uint); } set { _late = value; } }
        public bool lateSpecified { get { return _late != null; } set { if (value == (_late == null)) _late = value ? late : (uint?)null; } }
        private bool ShouldSerializelate() { return lateSpecified; }
        private void Resetlate() { lateSpecified = false; }

        private uint? _lost;
        [ProtoMember(4, IsRequired = false, Name = "lost", DataFormat = DataFormat.TwosComplement)]
        public uint lost { get { return _lost ?? default(uint); } set { _lost = value; } }
        public bool lostSpecified { get { return _lost != null; } set { if (value == (_lost == null)) _lost = value ? lost : (uint?)null; } }
        private bool ShouldSerializelost() { return lostSpecified; }
        private void Resetlost() { lostSpecified = false; }

        private uint? _resync;
        [ProtoMember(5, IsRequired = false, Name = "resync", DataFormat = DataFormat.TwosComplement)]
        public uint resync { get { return _resync ?? default(uint); } set { _resync = value; } }
        public bool resyncSpecified { get { return _resync != null; } set { if (value == (_resync == null)) _resync = value ? resync : (uint?)null; } }
        private bool ShouldSerializeresync() { return resyncSpecified; }
        private void Resetresync() { resyncSpecified = false; }
    }

    [ProtoContract(Name = "Reject")]
    public partial class Reject
    {
        /// <summary>
        /// The nested enum is its own protobuf contract, so its values are matched by number when a
        /// Reject is read.
        /// </summary>
        [ProtoContract(Name = "RejectType")]
        public enum RejectType
        {
            /// <summary>
            /// The number is what goes on the wire, so None is written as 0 and WrongVersion as 1.
            /// </summary>
            [ProtoEnum(Name = "None")] None = 0,
            [ProtoEnum(Name = "WrongVersion")] WrongVersion = 1,
            [ProtoEnum(Name = "InvalidUsername")] InvalidUsername = 2,
            [ProtoEnum(Name = "WrongUserPW")] WrongUserPW = 3,
            [ProtoEnum(Name = "WrongServerPW")] WrongServerPW = 4,
            [ProtoEnum(Name = "UsernameInUse")] UsernameInUse = 5,
            [ProtoEnum(Name = "ServerFull")] ServerFull = 6,
            [ProtoEnum(Name = "NoCertificate")] NoCertificate = 7,
            [ProtoEnum(Name = "AuthenticatorFail")] AuthenticatorFail = 8,
        }

        /// <summary>
        /// An absent type reads as RejectType.None through default(RejectType), which is 0;
        /// typeSpecified tells a missing type from one sent as None.
        /// </summary>
        private Reject.RejectType? _type;
        [ProtoMember(1, IsRequired = false, Name = "type")]
        public Reject.RejectType type { get { return _type ?? default(Reject.RejectType); } set { _type = value; } }
        /// <summary>
        /// Setting typeSpecified to true while unset stores None as a sent value, so the message
        /// then writes type 0.
        /// </summary>
        public bool typeSpecified { get { return _type != null; } set { if (value == (_type == null)) _type = value ? type : (Reject.RejectType?)null; } }
        private bool ShouldSerializetype() { return typeSpecified; }
        private void Resettype() { typeSpecified = false; }

        /// <summary>
        /// reason is an optional text alongside the type and stays null when not sent.
        /// </summary>
        private string _reason;
        [ProtoMember(2, IsRequired = false, Name = "reason")]
        public string reason { get { return _reason; } set { _reason = value; } }
        public bool reasonSpecified { get { return _reason != null; } set { if (value == (_reason == null)) _reason = value ? reason : (string)null; } }
        private bool ShouldSerializereason() { return reasonSpecified; }
        private void Resetreason() { reasonSpecified = false; }
    }

    [ProtoContract(Name = "ServerSync")]
    public partial class ServerSync
    {
        /// <summary>
        /// session, max_bandwidth and permissions are read through getters that return 0 when
        /// absent, so check the Specified flag wherever 0 could be a real value.
        /// </summary>
        private uint? _session;
        [ProtoMember(1, IsRequired = false, Name = "session", DataFormat = DataFormat.TwosComplement)]
        public uint session { get { return _session ?? default(uint); } set { _session = value; } }
        public bool sessionSpecified { get { return _session != null; } set { if (value == (_session == null)) _session = value ? session : (uint?)null; } }
        private bool ShouldSerializesession() { return sessionSpecified; }
        private void Resetsession() { sessionSpecified = false; }

        private uint? _max_bandwidth;
        [ProtoMember(2, IsRequired = false, Name = "max_bandwidth", DataFormat = DataFormat.TwosComplement)]
        public uint max_bandwidth { get { return _max_bandwidth ?? default(uint); } set { _max_bandwidth = value; } }
        public bool max_bandwidthSpecified { get { return _max_bandwidth != null; } set { if (value == (_max_bandwidth == null)) _max_bandwidth = value ? max_bandwidth : (uint?)null; } }
        private bool ShouldSerializemax_bandwidth() { return max_bandwidthSpecified; }
        private void Resetmax_bandwidth() { max_bandwidthSpecified = false; }

        /// <summary>
        /// welcome_text is null when the field was not sent.
        /// </summary>
        private string _welcome_text;
        [ProtoMember(3, IsRequired = false, Name = "welcome_text")]
        public string welcome_text { get { return _welcome_text; } set { _welcome_text = value; } }
        public bool welcome_textSpecified { get { return _welcome_text != null; } set { if (value == (_welcome_text == null)) _welcome_text = value ? welcome_text : (string)null; } }
        private bool ShouldSerializewelcome_text() { return welcome_textSpecified; }
        private void Resetwelcome_text() { welcome_textSpecified = false; }

        /// <summary>
        /// permissions is 64 bits wide (ulong), unlike the uint fields around it.
        /// </summary>
        private ulong? _permissions;
        [ProtoMember(4, IsRequired = false, Name = "permissions", DataFormat = DataFormat.TwosComplement)]
        public ulong permissions { get { return _permissions ?? default(ulong); } set { _permissions = value; } }
        public bool permissionsSpecified { get { return _permissions != null; } set { if (value == (_permissions == null)) _permissions = value ? permissions : (ulong?)null; } }
        private bool ShouldSerializepermissions() { return permissionsSpecified; }
        private void Resetpermissions() { permissionsSpecified = false; }
    }

    [ProtoContract(Name = "ChannelRemove")]
    public partial class ChannelRemove
    {
        /// <summary>
        /// channel_id is a plain uint with IsRequired, so it has no Specified flag and is written
        /// even when it is 0, which the optional pattern would leave out.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = "channel_id", DataFormat = DataFormat.TwosComplement)]
        public uint channel_id { get; set; }
    }

    [ProtoContract(Name = "ChannelState")]
    public partial class ChannelState
    {
        /// <summary>
        /// In ChannelState every field is optional, channel_id included, so channel_idSpecified has
        /// to be checked before treating 0 as an id.
        /// </summary>
        private uint? _channel_id;
        [ProtoMember(1, IsRequired = false, Name = "channel_id", DataFormat = DataFormat.TwosComplement)]
        public uint channel_id { get { return _channel_id ?? default(uint); } set { _channel_id = value; } }
        public bool channel_idSpecified { get { return _channel_id != null; } set { if (value == (_channel_id == null)) _channel_id = value ? channel_id : (uint?)null; } }
        private bool ShouldSerializechannel_id() { return channel_idSpecified; }
        private void Resetchannel_id() { channel_idSpecified = false; }

        /// <summary>
        /// parent reads 0 both when sent as 0 and when absent; only parentSpecified separates the
        /// two.
        /// </summary>
        private uint? _parent;
        [ProtoMember(2, IsRequired = false, Name = "parent", DataFormat = DataFormat.TwosComplement)]
        public uint parent { get { return _parent ?? default(uint); } set { _parent = value; } }
        public bool parentSpecified { get { return _parent != null; } set { if (value == (_parent == null)) _parent = value ? parent : (uint?)null; } }
        private bool ShouldSerializeparent() { return parentSpecified; }
        private void Resetparent() { parentSpecified = false; }

        private string _name;
        [ProtoMember(3, IsRequired = false, Name = "name")]
        public string name { get { return _name; } set { _name = value; } }
        public bool nameSpecified { get { return _name != null; } set { if (value == (_name == null)) _name = value ? name : (string)null; } }
        private bool ShouldSerializename() { return nameSpecified; }
        private void Resetname() { nameSpecified = false; }

        /// <summary>
        /// links is a repeated list of uints; a received message with no links leaves it empty.
        /// </summary>
        [ProtoMember(4, Name = "links", DataFormat = DataFormat.TwosComplement)]
        public List<uint> links { get { return _links; } }
        private readonly List<uint> _links = new List<uint>();

        private string _description;
        [ProtoMember(5, IsRequired = false, Name = "description")]
        public string description { get { return _description; } set { _description = value; } }
        public bool descriptionSpecified { get { return _description != null; } set { if (value == (_description == null)) _description = value ? description : (string)null; } }
        private bool ShouldSerializedescription() { return descriptionSpecified; }
        private void Resetdescription() { descriptionSpecified = false; }

        /// <summary>
        /// Numbers jump from 5 to 8, so fields 6 and 7 of an incoming ChannelState are skipped on
        /// read; a member added for them needs its own number, as a member's position in this class
        /// plays no part.
        /// </summary>
        private bool? _temporary;
        /// <summary>
        /// temporary is a nullable bool: unset, it reads false and is not written.
        /// </summary>
        [ProtoMember(8, IsRequired = false, Name = "temporary")]
        public bool temporary { get { return _temporary ?? default(bool); } set { _temporary = value; } }
        public bool temporarySpecified { get { return _temporary != null; } set { if (value == (_temporary == null)) _temporary = value ? temporary : (bool?)null; } }
        private bool ShouldSerializetemporary() { return temporarySpecified; }
        private void Resettemporary() { temporarySpecified = false; }

        /// <summary>
        /// position is a signed int with TwosComplement, so a negative position is written as a
        /// ten-byte varint rather than ZigZag-encoded.
        /// </summary>
        private int? _position;
        [ProtoMember(9, IsRequired = false, Name = "position", DataFormat = DataFormat.TwosComplement)]
        public int position { get { return _position ?? default(int); } set { _position = value; } }
        public bool positionSpecified { get { return _position != null; } set { if (value == (_position == null)) _position = value ? position : (int?)null; } }
        private bool ShouldSerializeposition() { return positionSpecified; }
        private void Resetposition() { positionSpecified = false; }
    }

    [ProtoContract(Name = "UserRemove")]
    public partial class UserRemove
    {
        /// <summary>
        /// All four fields are optional; an absent session or actor reads 0 and an absent reason
        /// reads null.
        /// </summary>
        private uint? _session;
        [ProtoMember(1, IsRequired = false, Name = "session", DataFormat = DataFormat.TwosComplement)]
        public uint session { get { return _session ?? default(uint); } set { _session = value; } }
        public bool sessionSpecified { get { return _session != null; } set { if (value == (_session == null)) _session = value ? session : (uint?)null; } }
        private bool ShouldSerializesession() { return sessionSpecified; }
        private void Resetsession() { sessionSpecified = false; }

        private uint? _actor;
        [ProtoMember(2, IsRequired = false, Name = "actor", DataFormat = DataFormat.TwosComplement)]
        public uint actor { get { return _actor ?? default(uint); } set { _actor = value; } }
        public bool actorSpecified { get { return _actor != null; } set { if (value == (_actor == null)) _actor = value ? actor : (uint?)null; } }
        private bool ShouldSerializeactor() { return actorSpecified; }
        private void Resetactor() { actorSpecified = false; }

        private string _reason;
        [ProtoMember(3, IsRequired = false, Name = "reason")]
        public string reason { get { return _reason; } set { _reason = value; } }
        public bool reasonSpecified { get { return _reason != null; } set { if (value == (_reason == null)) _reason = value ? reason : (string)null; } }
        private bool ShouldSerializereason() { return reasonSpecified; }
        private void Resetreason() { reasonSpecified = false; }

        private bool? _ban;
        /// <summary>
        /// ban reads false when absent; assigning false still makes it present and written.
        /// </summary>
        [ProtoMember(4, IsRequired = false, Name = "ban")]
        public bool ban { get { return _ban ?? default(bool); } set { _ban = value; } }
        public bool banSpecified { get { return _ban != null; } set { if (value == (_ban == null)) _ban = value ? ban : (bool?)null; } }
        private bool ShouldSerializeban() { return banSpecified; }
        private void Resetban() { banSpecified = false; }
    }

    [ProtoContract(Name = "UserState")]
    public partial class UserState
    {
        /// <summary>
        /// Every UserState field is optional, so a received message may carry any subset; use the
        /// Specified flags to tell which were sent before applying a value, since an unsent bool
        /// reads false and an unsent uint reads 0.
        /// </summary>
        private uint? _session;
        [ProtoMember(1, IsRequired = false, Name = "session", DataFormat = DataFormat.TwosComplement)]
        public uint session { get { return _session ?? default(uint); } set { _session = value; } }
        public bool sessionSpecified { get { return _session != null; } set { if (value == (_session == null)) _session = value ? session : (uint?)null; } }
        private bool ShouldSerializesession() { return sessionSpecified; }
        private void Resetsession() { sessionSpecified = false; }

        private uint? _actor;
        [ProtoMember(2, IsRequired = false, Name = "actor", DataFormat = DataFormat.TwosComplement)]
        public uint actor { get { return _actor ?? default(uint); } set { _actor = value; } }
        public bool actorSpecified { get { return _actor != null; } set { if (value == (_actor == null)) _actor = value ? actor : (uint?)null; } }
        private bool ShouldSerializeactor() { return actorSpecified; }
        private void Resetactor() { actorSpecified = false; }

        private string _name;
        [ProtoMember(3, IsRequired = false, Name = "name")]
        public string name { get { return _name; } set { _name = value; } }
        public bool nameSpecified { get { return _name != null; } set { if (value == (_name == null)) _name = value ? name : (string)null; } }
        private bool ShouldSerializename() { return nameSpecified; }
        private void Resetname() { nameSpecified = false; }

        /// <summary>
        /// user_id and session are separate uint fields; an absent user_id reads 0, the same as a
        /// sent 0.
        /// </summary>
        private uint? _user_id;
        [ProtoMember(4, IsRequired = false, Name = "user_id", DataFormat = DataFormat.TwosComplement)]
        public uint user_id { get { return _user_id ?? default(uint); } set { _user_id = value; } }
        public bool user_idSpecified { get { return _user_id != null; } set { if (value == (_user_id == null)) _user_id = value ? user_id : (uint?)null; } }
        private bool ShouldSerializeuser_id() { return user_idSpecified; }
        private void Resetuser_id() { user_idSpecified = false; }

        private uint? _channel_id;
        [ProtoMember(5, IsRequired = false, Name = "channel_id", DataFormat = DataFormat.TwosComplement)]
        public uint channel_id { get { return _channel_id ?? default(uint); } set { _channel_id = value; } }
        public bool channel_idSpecified { get { return _channel_id != null; } set { if (value == (_channel_id == null)) _channel_id = value ? channel_id : (uint?)null; } }
        private bool ShouldSerializechannel_id() { return channel_idSpecified; }
        private void Resetchannel_id() { channel_idSpecified = false; }

        /// <summary>
        /// mute, deaf, suppress, self_mute and self_deaf are separate nullable bools; setting one
        /// Specified flag to true while unset stores false as a sent value.
        /// </summary>
        private bool? _mute;
        [ProtoMember(6, IsRequired = false, Name = "mute")]
        public bool mute { get { return _mute ?? default(bool); } set { _mute = value; } }
        public bool muteSpecified { get { return _mute != null; } set { if (value == (_mute == null)) _mute = value ? mute : (bool?)null; } }
        private bool ShouldSerializemute() { return muteSpecified; }
        private void Resetmute() { muteSpecified = false; }

        private bool? _deaf;
        [ProtoMember(7, IsRequired = false, Name = "deaf")]
        public bool deaf { get { return _deaf ?? default(bool); } set { _deaf = value; } }
        public bool deafSpecified { get { return _deaf != null; } set { if (value == (_deaf == null)) _deaf = value ? deaf : (bool?)null; } }
        private bool ShouldSerializedeaf() { return deafSpecified; }
        private void Resetdeaf() { deafSpecified = false; }

        private bool? _suppress;
        [ProtoMember(8, IsRequired = false, Name = "suppress")]
        public bool suppress { get { return _suppress ?? default(bool); } set { _suppress = value; } }
        public bool suppressSpecified { get { return _suppress != null; } set { if (value == (_suppress == null)) _suppress = value ? suppress : (bool?)null; } }
        private bool ShouldSerializesuppress() { return suppressSpecified; }
        private void Resetsuppress() { suppressSpecified = false; }

        private bool? _self_mute;
        [ProtoMember(9, IsRequired = false, Name = "self_mute")]
        public bool self_mute { get { return _self_mute ?? default(bool); } set { _self_mute = value; } }
        public bool self_muteSpecified { get { return _self_mute != null; } set { if (value == (_self_mute == null)) _self_mute = value ? self_mute : (bool?)null; } }
        private bool ShouldSerializeself_mute() { return self_muteSpecified; }
        private void Resetself_mute() { self_muteSpecified = false; }

        private bool? _self_deaf;
        [ProtoMember(10, IsRequired = false, Name = "self_deaf")]
        public bool self_deaf { get { return _self_deaf ?? default(bool); } set { _self_deaf = value; } }
        public bool self_deafSpecified { get { return _self_deaf != null; } set { if (value == (_self_deaf == null)) _self_deaf = value ? self_deaf : (bool?)null; } }
        private bool ShouldSerializeself_deaf() { return self_deafSpecified; }
        private void Resetself_deaf() { self_deafSpecified = false; }

        /// <summary>
        /// Numbers jump from 10 to 14, so fields 11 to 13 of an incoming UserState are skipped when
        /// read.
        /// </summary>
        private string _comment;
        [ProtoMember(14, IsRequired = false, Name = "comment")]
        public string comment { get { return _comment; } set { _comment = value; } }
        public bool commentSpecified { get { return _comment != null; } set { if (value == (_comment == null)) _comment = value ? comment : (string)null; } }
        private bool ShouldSerializecomment() { return commentSpecified; }
        private void Resetcomment() { commentSpecified = false; }
    }

    [ProtoContract(Name = "TextMessage")]
    public partial class TextMessage
    {
        /// <summary>
        /// actor is the only optional scalar here; the three target lists have no flags and message
        /// is required.
        /// </summary>
        private uint? _actor;
        [ProtoMember(1, IsRequired = false, Name = "actor", DataFormat = DataFormat.TwosComplement)]
        public uint actor { get { return _actor ?? default(uint); } set { _actor = value; } }
        public bool actorSpecified { get { return _actor != null; } set { if (value == (_actor == null)) _actor = value ? actor : (uint?)null; } }
        private bool ShouldSerializeactor() { return actorSpecified; }
        private void Resetactor() { actorSpecified = false; }

        /// <summary>
        /// session, channel_id and tree_id are repeated uint lists; each stays empty unless entries
        /// are added or received.
        /// </summary>
        [ProtoMember(2, Name = "session", DataFormat = DataFormat.TwosComplement)]
        public List<uint> session { get { return _session; } }
        private readonly List<uint> _session = new List<uint>();

        [ProtoMember(3, Name = "channel_id", DataFormat = DataFormat.TwosComplement)]
        public List<uint> channel_id { get { return _channel_id; } }
        private readonly List<uint> _channel_id = new List<uint>();

        [ProtoMember(4, Name = "tree_id", DataFormat = DataFormat.TwosComplement)]
        public List<uint> tree_id { get { return _tree_id; } }
        private readonly List<uint> _tree_id = new List<uint>();

        /// <summary>
        /// Has no Specified flag: IsRequired marks it as a required field of the message, unlike
        /// every other member of TextMessage.
        /// </summary>
        [ProtoMember(5, IsRequired = true, Name = "message")]
        public string message { get; set; }
    }

    [ProtoContract(Name = "CryptSetup")]
    public partial class CryptSetup
    {
        /// <summary>
        /// The three byte arrays follow the reference pattern: null means not sent, and a
        /// zero-length array counts as specified.
        /// </summary>
        private byte[] _key;
        [ProtoMember(1, IsRequired = false, Name = "key")]
        public byte[] key { get { return _key; } set { _key = value; } }
        /// <summary>
        /// As with strings, setting keySpecified to true while key is null leaves it null; assign
        /// an array to make it present.
        /// </summary>
        public bool keySpecified { get { return _key != null; } set { if (value == (_key == null)) _key = value ? key : (byte[])null; } }
        private bool ShouldSerializekey() { return keySpecified; }
        private void Resetkey() { keySpecified = false; }

        private byte[] _client_nonce;
        [ProtoMember(2, IsRequired = false, Name = "client_nonce")]
        public byte[] client_nonce { get { return _client_nonce; } set { _client_nonce = value; } }
        /// <summary>
        /// client_nonce and server_nonce are independent optional fields; a message may carry
        /// either, both or neither, and each reads null when absent.
        /// </summary>
        public bool client_nonceSpecified { get { return _client_nonce != null; } set { if (value == (_client_nonce == null)) _client_nonce = value ? client_nonce : (byte[])null; } }
        private bool ShouldSerializeclient_nonce() { return client_nonceSpecified; }
        private void Resetclient_nonce() { client_nonceSpecified = false; }

        private byte[] _server_nonce;
        [ProtoMember(3, IsRequired = false, Name = "server_nonce")]
        public byte[] server_nonce { get { return _server_nonce; } set { _server_nonce = value; } }
        public bool server_nonceSpecified { get { return _server_nonce != null; } set { if (value == (_server_nonce == null)) _server_nonce = value ? server_nonce : (byte[])null; } }
        private bool ShouldSerializeserver_nonce() { return server_nonceSpecified; }
        private void Resetserver_nonce() { server_nonceSpecified = false; }
    }
}
