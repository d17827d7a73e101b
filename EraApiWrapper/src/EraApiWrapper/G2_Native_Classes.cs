/*
 * Holds plain data classes that Newtonsoft.Json converts to and from the JSON bodies of RPC
 * messages. Each outer JSON_ class, plus Symbols, groups the nested types for one message. Each
 * group ends in a root type with a single property named after the message, so serializing that
 * root gives an object whose only key is the message name, wrapping the payload. Apart from two
 * constructors in the create-policy group, there is no logic. Where present, the attributes drop
 * null references from the output, but int and bool members are always written. Nested types with
 * the same name in different groups are separate types, so values move from a response into a
 * request by copying their strings and numbers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Microsoft.VisualBasic;

namespace EraApiWrapper
{
    /// <summary>
    /// Acts only as a container: it has no members of its own, so callers reach the types as
    /// G2_Native_Classes.JSON_X.Y.
    /// </summary>
    public class G2_Native_Classes
    {
        /// <summary>
        /// Request that attaches a client task to a target with a trigger. Every property here
        /// carries NullValueHandling.Ignore, so a reference left null is left out of the JSON
        /// entirely rather than written as null.
        /// </summary>
        public class JSON_RpcAddClientTaskTargetRequest
        {
            public class ClientTaskUuid
            {
                /// <summary>
                /// A null uuid drops this key, so a ClientTaskUuid with no uuid set serializes as
                /// an empty object {}.
                /// </summary>
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string uuid { get; set; }
            }

            public class TargetUuid
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string uuid { get; set; }
            }

            /// <summary>
            /// Has no properties, so an instance serializes as {}. A null reference drops the
            /// triggerThrottle key, so whether the object is present is all this type can express.
            /// </summary>
            public class TriggerThrottle
            {
            }

            /// <summary>
            /// Like TriggerThrottle, this carries no data: a new instance sends {} and null omits
            /// the key.
            /// </summary>
            public class AsapTriggerCfg
            {
            }

            public class ClientTriggerConfiguration
            {
                /// <summary>
                /// Ignore has no effect on an int, which is never null, so triggerType is always
                /// written and goes out as 0 when unset.
                /// </summary>
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int triggerType { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public TriggerThrottle triggerThrottle { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public AsapTriggerCfg asapTriggerCfg { get; set; }
            }

            /// <summary>
            /// Both uuid wrappers must be assigned for their uuids to appear. If either is left
            /// null, its key disappears from the request.
            /// </summary>
            public class RpcAddClientTaskTargetRequest
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public ClientTaskUuid clientTaskUuid { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public TargetUuid targetUuid { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public ClientTriggerConfiguration clientTriggerConfiguration { get; set; }
            }

            /// <summary>
            /// Serializing this produces {"RpcAddClientTaskTargetRequest": {...}}. The JSON key
            /// comes from the property name, so renaming the property changes the message.
            /// </summary>
            public class RootObject
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public RpcAddClientTaskTargetRequest RpcAddClientTaskTargetRequest { get; set; }
            }
        }

        /// <summary>
        /// Carries one string inside the RpcCeCoreRpcRequest wrapper. Because there is no attribute
        /// here, a null request follows the serializer's own null handling instead of being
        /// dropped.
        /// </summary>
        public class JSON_RpcCeCoreRpcRequest
        {
            public class RpcCeCoreRpcRequest
            {
                public string request { get; set; }
            }

            public class RootObject
            {
                public RpcCeCoreRpcRequest RpcCeCoreRpcRequest { get; set; }
            }
        }

        /// <summary>
        /// After deserialization the text sits at root.RpcCeCoreRpcResponse.response. The wrapper
        /// stays null if the JSON lacks that key.
        /// </summary>
        public class JSON_RpcCeCoreRpcResponse
        {
            public class RpcCeCoreRpcResponse
            {
                public string response { get; set; }
            }

            public class RootObject
            {
                public RpcCeCoreRpcResponse RpcCeCoreRpcResponse { get; set; }
            }
        }

        /// <summary>
        /// Request that creates a client task from a name, a description and a task configuration.
        /// </summary>
        public class JSON_RpcCreateClientTaskRequest
        {
            public class StaticObjectData
            {
                public string name { get; set; }
                public string description { get; set; }
            }

            public class TaskOnDemandScan
            {
                /// <summary>
                /// scanProfile and cleaningEnabled have no attribute and are value types, so they
                /// are always sent, as 0 and false when unset.
                /// </summary>
                public int scanProfile { get; set; }
                public string customProfileName { get; set; }
                /// <summary>
                /// An empty scanTargets list is written as [], while a null list follows the
                /// serializer's null handling.
                /// </summary>
                public List<string> scanTargets { get; set; }
                public bool cleaningEnabled { get; set; }
            }

            /// <summary>
            /// Has no members: set taskUpdate to a new instance to send {}, or leave it null to
            /// omit the key.
            /// </summary>
            public class TaskUpdate
            {
            }

            /// <summary>
            /// taskType is always sent. Each of the two sub-configurations is dropped when null, so
            /// either one or both can be left out of the request.
            /// </summary>
            public class ClientTaskConfiguration
            {
                public int taskType { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public TaskOnDemandScan taskOnDemandScan { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public TaskUpdate taskUpdate { get; set; }
            }

            public class RpcCreateClientTaskRequest
            {
                public StaticObjectData staticObjectData { get; set; }
                public ClientTaskConfiguration clientTaskConfiguration { get; set; }
            }

            public class RootObject
            {
                public RpcCreateClientTaskRequest RpcCreateClientTaskRequest { get; set; }
            }
        }

        /// <summary>
        /// The new task's uuid string sits three levels down, at
        /// root.RpcCreateClientTaskResponse.staticObjectIdentification.uuid.uuid. Any level missing
        /// from the JSON leaves a null in that chain.
        /// </summary>
        public class JSON_RpcCreateClientTaskResponse
        {
            public class Uuid
            {
                public string uuid { get; set; }
            }

            public class StaticObjectIdentification
            {
                public Uuid uuid { get; set; }
                /// <summary>
                /// An int cannot record absence, so versionGuard reads as 0 when the JSON omits it.
                /// </summary>
                public int versionGuard { get; set; }
            }

            public class RpcCreateClientTaskResponse
            {
                public StaticObjectIdentification staticObjectIdentification { get; set; }
            }

            public class RootObject
            {
                public RpcCreateClientTaskResponse RpcCreateClientTaskResponse { get; set; }
            }
        }

        /// <summary>
        /// Returns the created group's identification, its name and description, and its parent
        /// link.
        /// </summary>
        public class JSON_RpcCreateStaticGroupResponse
        {
            public class Uuid
            {
                public string uuid { get; set; }
            }

            public class StaticObjectIdentification
            {
                public Uuid uuid { get; set; }
                public int versionGuard { get; set; }
            }

            public class StaticObjectData
            {
                public string name { get; set; }
                public string description { get; set; }
            }

            /// <summary>
            /// Unlike StaticObjectIdentification, which nests a Uuid object, this holds the parent
            /// uuid string directly. The parent's uuid is therefore read one level less deep:
            /// staticGroupRelations.parentGroup.uuid.
            /// </summary>
            public class ParentGroup
            {
                public string uuid { get; set; }
            }

            public class StaticGroupRelations
            {
                public ParentGroup parentGroup { get; set; }
            }

            public class RpcCreateStaticGroupResponse
            {
                public StaticObjectIdentification staticObjectIdentification { get; set; }
                public StaticObjectData staticObjectData { get; set; }
                public StaticGroupRelations staticGroupRelations { get; set; }
            }

            public class RootObject
            {
                public RpcCreateStaticGroupResponse RpcCreateStaticGroupResponse { get; set; }
            }
        }

        /// <summary>
        /// The exported policies arrive as a single string in policiesData. No parsing of that
        /// string happens here.
        /// </summary>
        public class JSON_RpcExportPoliciesResponse
        {
            public class RpcExportPoliciesResponse
            {
                public string policiesData { get; set; }
            }

            public class RootObject
            {
                public RpcExportPoliciesResponse RpcExportPoliciesResponse { get; set; }
            }
        }

        /// <summary>
        /// Each Result pairs a file name with its contents as a string. result is null, not empty,
        /// when the key is missing.
        /// </summary>
        public class JSON_RpcGetFilesResponse
        {
            public class Result
            {
                public string name { get; set; }
                public string contents { get; set; }
            }

            public class RpcGetFilesResponse
            {
                public List<Result> result { get; set; }
            }

            public class RootObject
            {
                public RpcGetFilesResponse RpcGetFilesResponse { get; set; }
            }
        }

        /// <summary>
        /// Every member in this request is optional. A null string or object is omitted, so an
        /// empty config serializes as {} and a null config leaves RpcOnlineInstallersRequest as {}.
        /// </summary>
        public class JSON_RpcOnlineInstallersRequest
        {
            public class agentPeerCertificateUuid
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string uuid { get; set; }
            }

            public class config
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string agentPeerCertificatePassword { get; set; }

                /// <summary>
                /// The property shares its name with its nested type, and the JSON key is
                /// agentPeerCertificateUuid. Leaving it null omits the key.
                /// </summary>
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public agentPeerCertificateUuid agentPeerCertificateUuid { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string customAgentPeerCertificate { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string serverHostname { get; set; }
            }

            public class RpcOnlineInstallersRequest
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public config config { get; set; }
            }

            public class RootObject
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public RpcOnlineInstallersRequest RpcOnlineInstallersRequest { get; set; }
            }
        }

        /// <summary>
        /// Unlike the create request, this sends identification, name and policy data together, and
        /// only description is optional. To reuse an identification read from
        /// JSON_RpcGetPolicyResponse, copy both the uuid string and versionGuard into these types,
        /// because the Uuid classes differ.
        /// </summary>
        public class JSON_RpcModifyPolicyRequest
        {
            public class Uuid
            {
                public string uuid { get; set; }
            }

            public class StaticObjectIdentification
            {
                public Uuid uuid { get; set; }
                public int versionGuard { get; set; }
            }

            public class StaticObjectData
            {
                public string name { get; set; }

                /// <summary>
                /// Only description is dropped when null. name has no attribute, so it follows the
                /// serializer's null handling.
                /// </summary>
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string description { get; set; }
            }

            /// <summary>
            /// data and product are plain strings with no attribute, sent exactly as assigned.
            /// </summary>
            public class PolicyData
            {
                public string data { get; set; }
                public string product { get; set; }
            }

            public class RpcModifyPolicyRequest
            {
                public StaticObjectIdentification staticObjectIdentification { get; set; }
                public StaticObjectData staticObjectData { get; set; }
                public PolicyData policyData { get; set; }
            }

            public class RootObject
            {
                public RpcModifyPolicyRequest RpcModifyPolicyRequest { get; set; }
            }
        }

        /// <summary>
        /// computers is a list, so the response can hold zero, one or several entries. Check it for
        /// null and for emptiness before indexing.
        /// </summary>
        public class JSON_RpcGetComputerResponse
        {
            public class Uuid
            {
                public string uuid { get; set; }
            }

            public class StaticObjectIdentification
            {
                public Uuid uuid { get; set; }
                public int versionGuard { get; set; }
            }

            public class StaticObjectData
            {
                public string name { get; set; }
                public string description { get; set; }
            }

            public class ComputerData
            {
                /// <summary>
                /// Reads as false when the JSON lacks is_muted, so absence cannot be told apart
                /// from an explicit false.
                /// </summary>
                public bool is_muted { get; set; }
            }

            public class ParentGroup
            {
                public string uuid { get; set; }
            }

            public class ComputerRelations
            {
                public ParentGroup parentGroup { get; set; }
            }

            public class Computer
            {
                public StaticObjectIdentification staticObjectIdentification { get; set; }
                public StaticObjectData staticObjectData { get; set; }
                public ComputerData computerData { get; set; }
                public ComputerRelations computerRelations { get; set; }
            }

            public class RpcGetComputerResponse
            {
                public List<Computer> computers { get; set; }
            }

            public class RootObject
            {
                public RpcGetComputerResponse RpcGetComputerResponse { get; set; }
            }
        }

        /// <summary>
        /// Same layout as the create-group response, but wrapped in a groups list, so the response
        /// can hold zero, one or several groups.
        /// </summary>
        public class JSON_RpcGetStaticGroupResponse
        {
            public class Uuid
            {
                public string uuid { get; set; }
            }

            public class StaticObjectIdentification
            {
                public Uuid uuid { get; set; }
                public int versionGuard { get; set; }
            }

            public class StaticObjectData
            {
                public string name { get; set; }
                public string description { get; set; }
            }

            public class ParentGroup
            {
                public string uuid { get; set; }
            }

            public class StaticGroupRelations
            {
                public ParentGroup parentGroup { get; set; }
            }

            public class Group
            {
                public StaticObjectIdentification staticObjectIdentification { get; set; }
                public StaticObjectData staticObjectData { get; set; }
                public StaticGroupRelations staticGroupRelations { get; set; }
            }

            public class RpcGetStaticGroupResponse
            {
                public List<Group> groups { get; set; }
            }

            public class RootObject
            {
                public RpcGetStaticGroupResponse RpcGetStaticGroupResponse { get; set; }
            }
        }

        /// <summary>
        /// Returns one policy rather than a list: its identification, its name and description, and
        /// its data and product strings.
        /// </summary>
        public class JSON_RpcGetPolicyResponse
        {
            public class Uuid
            {
                public string uuid { get; set; }
            }

            public class StaticObjectIdentification
            {
                public Uuid uuid { get; set; }
                public int versionGuard { get; set; }
            }

            public class StaticObjectData
            {
                public string name { get; set; }
                public string description { get; set; }
            }

            public class PolicyData
            {
                /// <summary>
                /// Request types elsewhere here have PolicyData classes with the same two string
                /// members, so these values can be copied across field by field.
                /// </summary>
                public string data { get; set; }
                public string product { get; set; }
            }

            public class RpcGetPolicyResponse
            {
                public StaticObjectIdentification staticObjectIdentification { get; set; }
                public StaticObjectData staticObjectData { get; set; }
                public PolicyData policyData { get; set; }
            }

            public class RootObject
            {
                public RpcGetPolicyResponse RpcGetPolicyResponse { get; set; }
            }
        }

        /// <summary>
        /// The only group whose types build their own children, so a fresh root is ready to fill
        /// without null checks.
        /// </summary>
        public class JSON_RpcCreatePolicyRequest
        {
            public class PolicyData
            {
                public string data { get; set; }
                public string product { get; set; }
            }

            public class StaticObjectData
            {
                /// <summary>
                /// A null description is dropped. name is always present in the output, as null
                /// when unset, unless the serializer is set to skip nulls.
                /// </summary>
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string description { get; set; }

                public string name { get; set; }
            }

            public class RpcCreatePolicyRequest
            {
                public PolicyData policyData { get; set; }
                public StaticObjectData staticObjectData { get; set; }

                /// <summary>
                /// Creates both children up front, so callers can assign policyData.data or
                /// staticObjectData.name straight away. A new request therefore serializes with
                /// both objects present, holding nulls until they are set.
                /// </summary>
                public RpcCreatePolicyRequest()
                {
                    policyData = new PolicyData();
                    staticObjectData = new StaticObjectData();
                }
            }

            public class RootObject
            {
                public RpcCreatePolicyRequest RpcCreatePolicyRequest { get; set; }

                /// <summary>
                /// Completes the chain: new RootObject() alone gives
                /// root.RpcCreatePolicyRequest.policyData and .staticObjectData ready to fill.
                /// Every other root type in this file starts with a null payload instead.
                /// </summary>
                public RootObject()
                {
                    this.RpcCreatePolicyRequest = new RpcCreatePolicyRequest();
                }
            }
        }

        /// <summary>
        /// The root's only property is named ReportCSVResponse, so this type reads JSON keyed by
        /// that name. If the key is absent, both levels stay null.
        /// </summary>
        public class JSON_RpcGenerateReportResponse
        {
            public class ReportCSVResponse
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string reportCSV { get; set; }
            }

            public class RootObject
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public ReportCSVResponse ReportCSVResponse { get; set; }
            }
        }

        /// <summary>
        /// Maps numeric ids to labels. The list keeps whatever entries arrive in their JSON order
        /// and does nothing about duplicate ids.
        /// </summary>
        public class JSON_RpcGetAllEnumTypesLabelsResponse
        {
            public class Label
            {
                public int type { get; set; }
                /// <summary>
                /// Typed object so it accepts any JSON value. A JSON null leaves it null, and for
                /// anything else callers must test its runtime type before use.
                /// </summary>
                public object res_id { get; set; }
                public string literal { get; set; }
            }

            public class EnumTypesToLabel
            {
                public int id { get; set; }
                public Label label { get; set; }
            }

            public class RpcGetAllEnumTypesLabelsResponse
            {
                public List<EnumTypesToLabel> enumTypesToLabels { get; set; }
            }

            public class RootObject
            {
                public RpcGetAllEnumTypesLabelsResponse RpcGetAllEnumTypesLabelsResponse { get; set; }
            }
        }

        /// <summary>
        /// Request tree for a report: root, then RpcGenerateReportRequest, then reportTemplate. The
        /// template splits into data (sorting, filters, used symbols) and rendering (a table of
        /// columns). Every property carries Ignore, so null objects and lists are dropped, but
        /// every int and bool is still written, as 0 or false when unset.
        /// </summary>
        public class JSON_RpcGenerateReportRequest
        {
            public class Sorting
            {
                /// <summary>
                /// ascending is a bool, so it is always sent and is false unless set.
                /// </summary>
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public bool ascending { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int symbol_id { get; set; }
            }

            /// <summary>
            /// All four members are value types, so a new interval goes out with durationFrom 0,
            /// durationTo 0, timeUnit 0 and roundDuration false.
            /// </summary>
            public class ValTimeInterval
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int durationFrom { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int durationTo { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int timeUnit { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public bool roundDuration { get; set; }
            }

            /// <summary>
            /// All six fields are always written. A date with only year, month and day set
            /// therefore sends hour 0, minute 0 and second 0.
            /// </summary>
            public class ValTimeDate
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int day { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int month { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int year { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int hour { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int minute { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int second { get; set; }
            }

            public class ValUuid
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string uuid { get; set; }
            }

            /// <summary>
            /// Holds four optional lists, one per kind of value, and only the non-null lists
            /// appear. For example, setting val_int to [5] and leaving the other three null sends
            /// {"val_int":[5]}.
            /// </summary>
            public class Operand
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public List<ValTimeInterval> val_time_interval { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public List<ValTimeDate> val_time_date { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public List<int> val_int { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public List<ValUuid> val_uuid { get; set; }
            }

            /// <summary>
            /// operand is dropped when null, but symbol_id and used_operator are always sent, so an
            /// unset filter still carries two zeros.
            /// </summary>
            public class Filter
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public Operand operand { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int symbol_id { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int used_operator { get; set; }
            }

            /// <summary>
            /// Has no members: a new instance sends {} as aggregation_parameter, and null omits it.
            /// </summary>
            public class AggregationParameter
            {
            }

            /// <summary>
            /// symbol_id here is a plain int, like the symbol_id in Sorting and Filter, and is
            /// always sent alongside column_id.
            /// </summary>
            public class UsedSymbol
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int column_id { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int symbol_id { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public AggregationParameter aggregation_parameter { get; set; }
            }

            public class Data
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public List<Sorting> sorting { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public List<Filter> filter { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public List<UsedSymbol> used_symbol { get; set; }

                /// <summary>
                /// query_usage_definition_id is always sent, as 0 when unset.
                /// </summary>
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int query_usage_definition_id { get; set; }
            }

            /// <summary>
            /// Same shape as the Label in JSON_RpcGetAllEnumTypesLabelsResponse, but a separate
            /// type, so copy a label across field by field. res_id is dropped only when null.
            /// </summary>
            public class Label
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int type { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public object res_id { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string literal { get; set; }
            }

            /// <summary>
            /// All three ints are written, so a Format attached to a column always sends maximum,
            /// minimum and icons.
            /// </summary>
            public class Format
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int maximum { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int minimum { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int icons { get; set; }
            }

            /// <summary>
            /// column_id, order and width are always written. label and format are dropped when
            /// left null.
            /// </summary>
            public class Column
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int column_id { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int order { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int width { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public Label label { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public Format format { get; set; }
            }

            /// <summary>
            /// A null columns list is dropped, while an empty one is written as [].
            /// </summary>
            public class Table
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public int type_id { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public List<Column> columns { get; set; }
            }

            /// <summary>
            /// draw_chart and draw_table default to false and are always sent. table is sent only
            /// when assigned.
            /// </summary>
            public class Rendering
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public bool draw_chart { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public bool draw_table { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public Table table { get; set; }
            }

            /// <summary>
            /// generate_drilldown is a bool, so it appears in every serialized template, as false
            /// unless set.
            /// </summary>
            public class ReportTemplate
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public Data data { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public Rendering rendering { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public bool generate_drilldown { get; set; }
            }

            public class RpcGenerateReportRequest
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public ReportTemplate reportTemplate { get; set; }
            }

            public class RootObject
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public RpcGenerateReportRequest RpcGenerateReportRequest { get; set; }
            }
        }

        /// <summary>
        /// Each of the three blobs arrives as a string and is null when its key is missing. A
        /// response that carries only some of the blobs leaves the others null.
        /// </summary>
        public class JSON_RpcOnlineInstallersResponse
        {
            public class installers
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string zippedLinuxInstallerBlob { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string zippedMacInstallerBlob { get; set; }

                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public string zippedWindowsInstallerBlob { get; set; }
            }

            public class RpcOnlineInstallersResponse
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public installers installers { get; set; }
            }

            public class RootObject
            {
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public RpcOnlineInstallersResponse RpcOnlineInstallersResponse { get; set; }
            }
        }

        /// <summary>
        /// Here versionGuard sits beside groupUuid at the top of the request, rather than inside a
        /// StaticObjectIdentification as in the modify-policy request. No member has an attribute,
        /// so nulls follow the serializer's handling, and an empty policiesUuids list is written as
        /// [].
        /// </summary>
        public class JSON_RpcSetStaticGroupPoliciesRequest
        {
            public class GroupUuid
            {
                public string uuid { get; set; }
            }

            public class PoliciesUuid
            {
                public string uuid { get; set; }
            }

            public class RpcSetStaticGroupPoliciesRequest
            {
                public GroupUuid groupUuid { get; set; }
                public int versionGuard { get; set; }
                public List<PoliciesUuid> policiesUuids { get; set; }
            }

            public class RootObject
            {
                public RpcSetStaticGroupPoliciesRequest RpcSetStaticGroupPoliciesRequest { get; set; }
            }
        }

        /// <summary>
        /// Response types for the all-symbols call. The root is named RpcGetAllSymbolsResponseRoot
        /// rather than RootObject, but it wraps the payload under the message-name key in the same
        /// way.
        /// </summary>
        public class Symbols
        {
            public class DefaultLabel
            {
                public int type { get; set; }
                public object res_id { get; set; }
                public string literal { get; set; }
            }

            public class Symbol
            {
                public DefaultLabel default_label { get; set; }
                /// <summary>
                /// These five ints read as 0 when their keys are missing, so a symbol lacking a
                /// field cannot be told apart from one holding 0.
                /// </summary>
                public int data_id { get; set; }
                public int symbol_id { get; set; }
                public int log_id { get; set; }
                public int symbol_data_type { get; set; }
                public int symbol_aggregation { get; set; }
                /// <summary>
                /// Typed object like res_id, so it takes any JSON value, and callers must check its
                /// runtime type before use.
                /// </summary>
                public object field_of_interest_id { get; set; }
            }

            public class RpcGetAllSymbolsResponse
            {
                public List<Symbol> symbols { get; set; }
            }

            public class RpcGetAllSymbolsResponseRoot
            {
                public RpcGetAllSymbolsResponse RpcGetAllSymbolsResponse { get; set; }
            }
        }
    }
}
