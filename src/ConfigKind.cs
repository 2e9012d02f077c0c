internal enum ConfigKind
{
}
