namespace LogFileClient.LogServerRef {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LogFileError", Namespace="http://schemas.datacontract.org/2004/07/LogFileServer")]
    public enum LogFileError : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ERROR = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SUCCESS = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INVALID_TOKEN = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NO_NETWORK = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FILE_NOT_FOUND = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FILE_ACCESS_DENIED = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FILE_WRITE_ERROR = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INVALID_FILENAME = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INVALID_ENDPOINT = 8,
    }
}
