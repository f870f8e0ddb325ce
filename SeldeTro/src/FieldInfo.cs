/*
 * Wraps either a field or a record and keeps in FieldType which one, so Path can choose its
 * source: a field reports its parent's path, a record its own. Name and FieldValue read only
 * Field, so a record entry has a null Name.
 */
namespace SeldeTro
{
  public class FieldInfo
  {
    protected FieldInfo()
    { }


    public FieldInfo(IAcpField field) : this()
    {
      Field = field;
      FieldType = FieldInfoType.Field;
    }

    public FieldInfo(IAcpFeatureNode node) : this()
    {
      Node = node;
      FieldType = FieldInfoType.Record;
    }

    public FieldInfoType FieldType  { get; private set; }
    public IAcpField  Field         { get; private set; }
    public IAcpFeatureNode Node { get; private set; }

    public string Path
    {
      get
      {
        string retVal = null;
        switch (FieldType)
        {
          case FieldInfoType.Field:
            retVal = Field == null ? null : Field.Parent.Path;
            break;
          case FieldInfoType.Record:
            retVal = Node == null ? null : Node.Path;
            break;
        }
        return retVal;
      }
    }
    public string Name
    {
      get
      {
        if (Field != null)
          return Field.UIName;

        return null;
      }
    }
    public string FieldValue
    {
      get
      {
        return Utility.FormatFieldValue(Field);
      }
    }
  }
}
