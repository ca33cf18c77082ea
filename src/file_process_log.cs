/*
 * Public-field record describing one processed file: load date, type, ID, name, number, start and
 * end times, record count and processing status.
 */
using System;

namespace MileVio
{
    public class file_process_log
    {
       public String LOAD_DATE;
       public String FILE_TYPE;
       public String FILE_ID;
       public String FILE_NAME;
       public Int32 FILE_NUMBER;
       public String START_TIME;
       public String END_TIME;
       public Int32 NUM_RECORDS;
       public String PROCESSING_STATUS;
    }
}
