/*
 * Data contract types for a serialized search response: the "results" member maps to Results, and
 * each entry's "id" and "resource_url" members map to Result's Id and ResourceUrl.
 */
namespace HomeMedia_DatabaseManager.Music_Files.Grabber.Discogs
{
  using System.Runtime.Serialization;
  using System.Collections.Generic;

  [System.Runtime.Serialization.DataContractAttribute()]
  internal class SearchResult
  {
    [System.Runtime.Serialization.DataMemberAttribute(Name = "results")]
    public List<Result> Results { get; set; }

    public SearchResult()
    {
      // DataContract serializers skip constructors, so this empty list applies only to instances
      // created with new.
      this.Results = new List<Result>();
    }


    [System.Runtime.Serialization.DataContractAttribute()]
    public class Result
    {
      [System.Runtime.Serialization.DataMemberAttribute(Name = "id")]
      public int Id { get; set; }

      [System.Runtime.Serialization.DataMemberAttribute(Name = "resource_url")]
      public string ResourceUrl { get; set; }

      public Result() { }
    }
  }
}
