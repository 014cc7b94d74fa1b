namespace NewLoopPlus.Core;

/// <summary>一次字段写入，字段名自行处理大小写</summary>
public sealed record FieldSet(string Field, FieldValue Value);
