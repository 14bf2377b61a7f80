// The AutoFields form library: schema nodes the web client's form renders. Newtonsoft serializes each
// node by its runtime type with the property names as written, so the lower-case names are the JSON
// names the form reads. "type" names the kind of node.
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Libraries.Agent.AutoFields
{
    /// <summary>
    /// The form: option lists the selects read ($AutoField.values) and the schema tree.
    /// </summary>
    public class AutoFieldsContainer
    {
        public IValues values { get; set; } = null!;

        public List<ISchema> schema { get; set; } = [];
    }
}

namespace Gallerel.Libraries.Agent.AutoFields.Types
{
    public enum ContainerType
    {
        Tabs,
        Accordion
    }

    public enum FieldType
    {
        Text,
        Text1Line,
        Number,
        Secret
    }
}

namespace Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces
{
    public interface IAttribute;
}

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    public class AttributeRequired : IAttribute
    {
        public bool Required { get; set; }
    }

    public class AttributeRequiredMaxMin : AttributeRequired
    {
        public int Max { get; set; }

        public int Min { get; set; }
    }

    /// <summary>
    /// The field is required while the checkbox at checkboxPath is in the given state.
    /// </summary>
    public class AttributeShowRequiredOnCheckbox(string checkboxPath, bool requiredWhenChecked) : IAttribute
    {
        public string checkbox { get; set; } = checkboxPath;

        public bool requiredWhenChecked { get; set; } = requiredWhenChecked;
    }
}

namespace Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces
{
    public interface IMessage;
}

namespace Gallerel.Libraries.Agent.AutoFields.Messages
{
    public class MessageRequired : IMessage
    {
        public string Required { get; set; } = string.Empty;
    }
}

namespace Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces
{
    public interface ISchema
    {
        string type { get; }
    }

    public interface IValues;
}

namespace Gallerel.Libraries.Agent.AutoFields.Schemas
{
    /// <summary>
    /// Tabs or an accordion; each entry holds an id, a label and its children.
    /// </summary>
    public class SchemaContainers(ContainerType containerType) : ISchema
    {
        public string type => "containers";

        public string containerType { get; set; } = containerType.ToString();

        public List<SchemaContainer> containers { get; set; } = [];

        public SchemaContainers AddSchemaInContainer(string id, string labelHtml, List<ISchema> children)
        {
            containers.Add(new SchemaContainer { id = id, label = labelHtml, schema = children });
            return this;
        }
    }

    public class SchemaContainer
    {
        public string id { get; set; } = string.Empty;

        public string label { get; set; } = string.Empty;

        public List<ISchema> schema { get; set; } = [];
    }

    /// <summary>
    /// A checkbox bound to a bool property.
    /// </summary>
    public class SchemaCheckboxOverride(string property, string label, string description) : ISchema
    {
        public virtual string type => "checkbox";

        public string property { get; set; } = property;

        public string label { get; set; } = label;

        public string description { get; set; } = description;
    }

    /// <summary>
    /// An input of the field type with its attributes and messages.
    /// </summary>
    public class SchemaInputAttrMsgs(string property, FieldType fieldType, string label, string? description, IAttribute attr, IMessage msgs) : ISchema
    {
        public string type => "input";

        public string property { get; set; } = property;

        public string fieldType { get; set; } = fieldType.ToString();

        public string label { get; set; } = label;

        public string? description { get; set; } = description;

        public IAttribute attr { get; set; } = attr;

        public IMessage msgs { get; set; } = msgs;
    }

    /// <summary>
    /// A select whose options come from the ng-options expression.
    /// </summary>
    public class SchemaSelect(string property, string label, string description, string optionsExpr) : ISchema
    {
        public virtual string type => "select";

        public string property { get; set; } = property;

        public string label { get; set; } = label;

        public string description { get; set; } = description;

        public string options { get; set; } = optionsExpr;
    }

    public class SchemaSelectAttrMsgs(string property, string label, string description, string optionsExpr, IAttribute attr, IMessage msgs)
        : SchemaSelect(property, label, description, optionsExpr)
    {
        public IAttribute attr { get; set; } = attr;

        public IMessage msgs { get; set; } = msgs;
    }

    /// <summary>
    /// A list property: its children are bound relative to each item, and defaultValue is the new item.
    /// </summary>
    public class SchemaRepeat(string repeatProperty, string label, string description, List<ISchema> children, object defaultValue) : ISchema
    {
        public string type => "repeat";

        public string property { get; set; } = repeatProperty;

        public string label { get; set; } = label;

        public string description { get; set; } = description;

        public List<ISchema> schema { get; set; } = children;

        public object defaultValue { get; set; } = defaultValue;
    }
}
