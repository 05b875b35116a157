namespace AddinInterfaces.Models.DynamicRanges
{
}
