namespace MelneRa.Tools.VersionUpdate.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
namespace MelneRa.Tools.VersionUpdate {
    internal enum UnionChoice: int {
        
        File = 1,
        
        Catalog = 2,
        
        Blob = 3,
        
        Signer = 4,
        
        Cert = 5,
    }
    
 
    internal enum UIContext: int {
        
        Execute = 0,
        
        Install = 1,
    }
    
 
    internal enum RevocationCheckFlags: int {
        
        None = 0,
        
        WholeChain = 1,
    }
    
 
    internal enum StateAction: int {
        
        Ignore = 0,
        
        Verify = 1,
        
        Close = 2,
        
        AutoCache = 3,
        
        AutoCacheFlush = 4,
    }
    
 
    internal enum AllocMethod: int {
        
        HGlobal = 0,
        
        CoTaskMem = 1,
    }
    
 
    internal enum UiChoice: int {
        
        All = 1,
        
        NoUI = 2,
        
        NoBad = 3,
        
        NoGood = 4,
    }
    
 
    internal enum TrustProviderFlags: int {
        
        UseIE4Trust = 1,
        
        NoIE4Chain = 2,
        
        NoPolicyUsage = 4,
        
        RevocationCheckNone = 16,
        
        RevocationCheckEndCert = 32,
        
        RevocationCheckChain = 64,
        
        RecovationCheckChainExcludeRoot = 128,
        
        Safer = 256,
        
        HashOnly = 512,
        
        UseDefaultOSVerCheck = 1024,
        
        LifetimeSigning = 2048,
    }
}
namespace MelneRa.Tools.VersionUpdate.Security.WinTrust {
    internal enum WinTrustDataStateAction : uint {
        
        Ignore = 0U,
        
        Verify = 1U,
        
        Close = 2U,
        
        AutoCache = 3U,
        
        AutoCacheFlush = 4U,
    }
    
 
    internal enum WinVerifyTrustResult : uint {
        
        Success = 0U,
        
        ProviderUnknown = 2148204545U,
        
        ActionUnknown = 2148204546U,
        
        SubjectFormUnknown = 2148204547U,
        
        SubjectNotTrusted = 2148204548U,
        
        FileNotSigned = 2148204800U,
        
        SubjectExplicitlyDistrusted = 2148204817U,
        
        SignatureOrFileCorrupt = 2148098064U,
        
        SubjectCertExpired = 2148204801U,
        
        SubjectCertificateRevoked = 2148204812U,
        
        UntrustedRoot = 2148204809U,
    }
    
 
    internal enum WinTrustDataUIChoice : uint {
        
        All = 1U,
        
        None = 2U,
        
        NoBad = 3U,
        
        NoGood = 4U,
    }
    
 
    internal enum WinTrustDataUIContext : uint {
        
        Execute = 0U,
        
        Install = 1U,
    }
    
 
    internal enum WinTrustDataChoice : uint {
        
        File = 1U,
        
        Catalog = 2U,
        
        Blob = 3U,
        
        Signer = 4U,
        
        Certificate = 5U,
    }
    
 
    internal enum WinTrustDataRevocationChecks : uint {
        
        None = 0U,
        
        WholeChain = 1U,
    }
}
