namespace CallaRio.Infrastructure.DbHelper;

/// <summary>
/// InPutList.InputType values of the parameters that are typed in as free text.
/// </summary>
public enum InputTypes
{
    TextBox = 20,
    TextArea = 30
}
