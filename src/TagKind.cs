/// <summary>
/// What a licence tag names: every host (the trial), or one hostname with its e-mail.
/// </summary>
internal enum TagKind
{
    AllHostnamesValid,
    SpecificHostnames,
}
