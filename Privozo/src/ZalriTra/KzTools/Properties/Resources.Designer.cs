namespace ZalriTra.KzTools.Properties;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
internal class Resources {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resources() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZalriTra.KzTools.Properties.Resources", typeof(Resources).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Root.
    /// </summary>
    internal static string DEFAULT_ROOT_NODE_NAME {
        get {
            return ResourceManager.GetString("DEFAULT_ROOT_NODE_NAME", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Cannot copy unsorted.
    /// </summary>
    internal static string ERROR_CANNOT_COPY_TO_RESOURCE_TREE {
        get {
            return ResourceManager.GetString("ERROR_CANNOT_COPY_TO_RESOURCE_TREE", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to The file does not exist: {0}.
    /// </summary>
    internal static string ERROR_DOES_NOT_EXIST {
        get {
            return ResourceManager.GetString("ERROR_DOES_NOT_EXIST", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to The file is empty: {0}.
    /// </summary>
    internal static string ERROR_EMPTY_FILE {
        get {
            return ResourceManager.GetString("ERROR_EMPTY_FILE", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Unsorted.
    /// </summary>
    internal static string UNSORTED_NODE_NAME {
        get {
            return ResourceManager.GetString("UNSORTED_NODE_NAME", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Unsorted.
    /// </summary>
    internal static string UNSORTED_RESOURCE_NODE_NAME {
        get {
            return ResourceManager.GetString("UNSORTED_RESOURCE_NODE_NAME", resourceCulture);
        }
    }
}
